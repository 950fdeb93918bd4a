/*
 * Property bag for the directives of a systemd path section: the paths to watch, the unit to start
 * and whether to create the directory.
 */
namespace LinuxHost.Services
{
    public class SystemdPath
    {
        public string PathExists { get; set; }
        public string PathExistsGlob { get; set; }
        public string PathChanged { get; set; }
        public string PathModified { get; set; }
        public string DirectoryNotEmpty { get; set; }
        public string Unit { get; set; }
        public bool MakeDirectory { get; set; }
    }
}
