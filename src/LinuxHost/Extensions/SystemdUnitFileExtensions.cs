/*
 * Serializes a SystemdUnitFile to unit-file text. [Unit] and [Install] are always written;
 * [Service] and [Mount] appear only when set. Each entry is a key=value line, and sections are
 * separated by a blank line.
 */
using System.Text;
using LinuxHost.Services;

namespace LinuxHost.Extensions;

public static class SystemdUnitFileExtensions
{
    /// <summary>
    /// Writes the unit in systemd's INI form; empty values are left out.
    /// </summary>
    public static string ToIni(this SystemdUnitFile file)
    {
        var builder = new StringBuilder();

        builder.AppendLine("[Unit]");
        append(builder, "Description", file.Unit.Description);
        append(builder, "Documentation", file.Unit.Documentation);
        append(builder, "After", file.Unit.After);
        append(builder, "Before", file.Unit.Before);
        append(builder, "Requires", file.Unit.Requires);
        append(builder, "Wants", file.Unit.Wants);

        if (file.Service is { } service)
        {
            builder.AppendLine().AppendLine("[Service]");
            append(builder, "Type", service.Type);
            append(builder, "ExecStart", service.ExecStart);
            append(builder, "ExecStop", service.ExecStop);
            append(builder, "WorkingDirectory", service.WorkingDirectory);
            append(builder, "User", service.User);
            append(builder, "Group", service.Group);
            // Restart is a bool, so it always writes either always or no; it is the only Service
            // key that is never left out.
            append(builder, "Restart", service.Restart ? "always" : "no");
            append(builder, "RestartSec", service.RestartSec);
        }

        if (file.Mount is { } mount)
        {
            builder.AppendLine().AppendLine("[Mount]");
            append(builder, "What", mount.What);
            append(builder, "Where", mount.Where);
            append(builder, "Type", mount.Type);
            append(builder, "Options", mount.Options);
        }

        builder.AppendLine().AppendLine("[Install]");
        append(builder, "WantedBy", file.Install.WantedBy);

        return builder.ToString();
    }

    private static void append(StringBuilder builder, string key, string value)
    {
        // Null and empty values write nothing, so a section with no values still gets its header.
        if (!string.IsNullOrEmpty(value))
            builder.AppendLine($"{key}={value}");
    }

    private static void append(StringBuilder builder, string key, string[] values)
        => append(builder, key, string.Join(' ', values));
}
