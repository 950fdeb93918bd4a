#!/usr/bin/env python3
"""Stand-in for the Linux appliance host commands that cannot run on a build/test machine:
lsblk, smartctl, pvcreate/vgcreate/lvcreate, pvs/vgs/lvs, mkfs, mount/umount, systemctl, docker and netplan,
and insert-medium, which puts an update medium into the stand-in machine.
Each command in stubs/bin calls this file with its own name. The host's disks, LVM, file systems,
mounts, systemd units, docker images/containers/networks and the applied netplan configuration are
kept as JSON in $ELDALIN_STUB_STATE/state.json (default /tmp/eldalin-stubs); every command reads and
changes that state the way the real command changes the host. Nothing on the real host is touched
except what systemctl starts (which is again a stand-in), the directories a mount needs and the files that
an update medium shows where it is mounted."""
import fcntl, glob, hashlib, json, os, random, re, shlex, shutil, string, subprocess, sys, tarfile

STATE_DIR = os.environ.get("ELDALIN_STUB_STATE", "/tmp/eldalin-stubs")
UNIT_DIR = "/etc/systemd/system"
GIB, MIB, EXTENT = 1 << 30, 1 << 20, 4 << 20


def seed():
    # The stand-in machine: a system disk in use and three blank data disks.
    disks = {"/dev/sda": ["QEMU", "QEMU HARDDISK", "SYS0001", 32], "/dev/sdb": ["ATA", "DATA DISK", "DAT0001", 10],
             "/dev/sdc": ["ATA", "DATA DISK", "DAT0002", 10], "/dev/sdd": ["ATA", "DATA DISK", "DAT0003", 10]}
    return {"disks": {p: {"vendor": v, "model": m, "serial": s, "size": g * GIB, "hotplug": False, "smart": True}
                      for p, (v, m, s, g) in disks.items()},
            "fs": {"/dev/sda": "ext4"}, "mounts": {"/dev/sda": ["/"]},
            "pvs": {}, "vgs": {}, "lvs": {},
            "units": {}, "enabled": [], "active": [], "power": [],
            "images": {}, "containers": {}, "networks": {"bridge": {"subnet": "172.17.0.0/16"}},
            "netplan": None}


def fail(message, code=1):
    print(message, file=sys.stderr)
    raise SystemExit(code)


def lv_device(vg, lv):
    return "/dev/mapper/%s-%s" % (vg.replace("-", "--"), lv.replace("-", "--"))


def resolve(state, path):
    """Maps /dev/<vg>/<lv> and /dev/mapper/<vg>-<lv> to the logical volume key, disks to themselves."""
    if path in state["disks"]:
        return path
    for key in state["lvs"]:
        vg, lv = key.split("/")
        if path in ("/dev/%s/%s" % (vg, lv), lv_device(vg, lv)):
            return "/dev/%s/%s" % (vg, lv)
    return None


def extents(size):
    return max(0, (size - MIB) // EXTENT)


def vg_extents(state, vg):
    return sum(extents(state["disks"][p]["size"]) for p in state["vgs"][vg]["pvs"])


def used_extents(state, vg):
    return sum(lv["raw"] for key, lv in state["lvs"].items() if key.startswith(vg + "/"))


def options(argv, flags, valued):
    """Splits argv into {option: value or True} and positional arguments."""
    opts, rest, i = {}, [], 0
    while i < len(argv):
        a = argv[i]
        if a in valued:
            opts.setdefault(a, []).append(argv[i + 1]); i += 2; continue
        if a.startswith("--") and "=" in a and a.split("=")[0] in valued:
            k, v = a.split("=", 1); opts.setdefault(k, []).append(v); i += 1; continue
        if a in flags:
            opts[a] = True
        else:
            rest.append(a)
        i += 1
    return opts, rest


# ---- block devices -------------------------------------------------------------------------
def human(size):
    for unit in "BKMGT":
        if size < 1024 or unit == "T":
            return ("%.1f%s" % (size, unit)).replace(".0", "")
        size /= 1024


def du(path):
    return sum(os.path.getsize(os.path.join(d, f)) for d, _, fs in os.walk(path) for f in fs
               if os.path.isfile(os.path.join(d, f)))


def lsblk(state, argv):
    opts, paths = options(argv, {"-J", "-b", "-d", "--json", "--bytes", "--nodeps"}, {"-o", "--output"})
    columns = [c.lower() for c in ",".join(opts.get("-o", opts.get("--output", ["NAME,SIZE,TYPE,MOUNTPOINTS"]))).split(",")]
    in_bytes = "-b" in opts or "--bytes" in opts

    def entry(path, kind, size, extra):
        mounts = state["mounts"].get(path, [])
        values = {"name": os.path.basename(path), "path": path, "type": kind,
                  "size": size if in_bytes else human(size), "fstype": state["fs"].get(path),
                  "mountpoints": mounts or [None], "mountpoint": mounts[0] if mounts else None,
                  "fsused": sum(du(m) for m in mounts) if mounts and "fsused" in columns else None,
                  "vendor": None, "model": None, "serial": None, "hotplug": False, "rm": False}
        values.update(extra)
        return {c: values.get(c) for c in columns}

    def volume(key):
        vg, lv = key.split("/")
        found, device = entry("/dev/" + key, "lvm", state["lvs"][key]["size"], {}), lv_device(vg, lv)
        for c, v in (("name", device.split("/")[-1]), ("path", device)):
            if c in columns:
                found[c] = v
        return found

    def disk(path):
        d = state["disks"][path]
        found = entry(path, "disk", d["size"], {"vendor": d["vendor"].ljust(8), "model": d["model"],
                                                "serial": d["serial"], "hotplug": d["hotplug"], "rm": d["hotplug"]})
        children = [volume(k) for k, lv in state["lvs"].items() if path in lv["pvs"]]
        if children and "-d" not in opts and "--nodeps" not in opts:
            found["children"] = children
        return found

    devices = []
    for p in paths or sorted(state["disks"]):
        key = resolve(state, p)
        if key is None:
            fail("lsblk: %s: not a block device" % p, 32)
        devices.append(disk(key) if key in state["disks"] else volume(key[5:]))
    if "-J" in opts or "--json" in opts:
        print(json.dumps({"blockdevices": devices}, indent=3))
    else:
        for d in devices:
            print(" ".join(str(v) for v in d.values() if not isinstance(v, list)))


def smartctl(state, argv):
    path = argv[-1]
    if path not in state["disks"]:
        print(json.dumps({"smartctl": {"exit_status": 2, "messages": [{"string": path + ": No such device"}]}}))
        raise SystemExit(2)
    passed = state["disks"][path]["smart"]
    print(json.dumps({"device": {"name": path}, "smart_status": {"passed": passed}, "smartctl": {"exit_status": 0 if passed else 8}}))
    raise SystemExit(0 if passed else 8)


def mkfs(state, argv):
    opts, rest = options(argv, {"-F", "-q"}, {"-t"})
    kind = opts.get("-t", ["ext2"])[0]
    if not rest:
        fail("Usage: mkfs [-t <type>] <device>")
    key = resolve(state, rest[-1])
    if key is None:
        fail("mke2fs: The file %s does not exist and no size was specified." % rest[-1])
    if state["mounts"].get(key):
        fail("%s is mounted; will not make a filesystem here!" % rest[-1])
    state["fs"][key] = kind
    print("Creating filesystem %s on %s" % (kind, rest[-1]))


def mount(state, argv):
    opts, rest = options(argv, {"-a"}, {"-t", "-o"})
    if not rest:
        for dev, points in state["mounts"].items():
            for p in points:
                print("%s on %s type %s" % (dev, p, state["fs"].get(dev)))
        return
    if len(rest) != 2:
        fail("mount: bad usage")
    key = resolve(state, rest[0])
    if key is None:
        fail("mount: %s: special device %s does not exist." % (rest[1], rest[0]), 32)
    if not os.path.isdir(rest[1]):
        fail("mount: %s: mount point does not exist." % rest[1], 32)
    kind = opts.get("-t", [state["fs"].get(key)])[0]
    if state["fs"].get(key) is None or state["fs"].get(key) != kind:
        fail("mount: %s: wrong fs type, bad option, bad superblock on %s." % (rest[1], rest[0]), 32)
    points = state["mounts"].setdefault(key, [])
    if rest[1] in points:
        fail("mount: %s: %s already mounted on %s." % (rest[1], rest[0], rest[1]), 32)
    points.append(rest[1])
    for name in medium_files(key):
        shutil.copy(os.path.join(STATE_DIR, "media", os.path.basename(key), name), rest[1])


def umount(state, argv):
    _, rest = options(argv, {"-l", "-f", "-q"}, set())
    if len(rest) != 1:
        fail("umount: bad usage")
    for key, points in state["mounts"].items():
        if rest[0] in points or rest[0] == key and points:
            point = rest[0] if rest[0] in points else points[-1]
            points.remove(point)
            for name in medium_files(key):
                os.remove(os.path.join(point, name))
            return
    fail("umount: %s: not mounted." % rest[0], 32)


# ---- update media ---------------------------------------------------------------------------
def medium_files(key):
    """The files of an update medium, which its file system shows where it is mounted."""
    folder = os.path.join(STATE_DIR, "media", os.path.basename(key))
    return sorted(os.listdir(folder)) if os.path.isdir(folder) else []


def insert_medium(state, argv):
    """No host command: an update medium holding these files is put into a free port of the machine,
    where it shows as a hot-removable disk with its own file system."""
    path = next("/dev/sd" + c for c in string.ascii_lowercase if "/dev/sd" + c not in state["disks"])
    folder = os.path.join(STATE_DIR, "media", os.path.basename(path))
    os.makedirs(folder, exist_ok=True)
    for f in argv:
        shutil.copy(f, folder)
    state["disks"][path] = {"vendor": "USB", "model": "UPDATE MEDIUM", "serial": "USB" + os.urandom(4).hex().upper(),
                            "size": 8 * GIB, "hotplug": True, "smart": True}
    state["fs"][path] = "vfat"
    print(path)


# ---- LVM ------------------------------------------------------------------------------------
def pvcreate(state, argv, quiet=False):
    _, paths = options(argv, {"-y", "-f", "-ff", "--yes"}, set())
    for p in paths:
        if p not in state["disks"]:
            fail("  No device found for %s." % p, 5)
        if state["mounts"].get(p) or any(p in lv["pvs"] for lv in state["lvs"].values()):
            fail("  Can't open %s exclusively.  Mounted filesystem?" % p, 5)
        if p in state["pvs"] and state["pvs"][p]:
            fail("  Can't initialize physical volume \"%s\" of volume group \"%s\"" % (p, state["pvs"][p]), 5)
        state["pvs"][p] = ""
        state["fs"][p] = "LVM2_member"
        if not quiet:
            print("  Physical volume \"%s\" successfully created." % p)


def vgcreate(state, argv):
    _, rest = options(argv, {"-y", "-f"}, {"-s"})
    if len(rest) < 2:
        fail("  Please provide volume group name and physical volumes", 3)
    name, paths = rest[0], rest[1:]
    if name in state["vgs"]:
        fail("  A volume group called %s already exists." % name, 5)
    for p in paths:
        if p not in state["pvs"]:
            pvcreate(state, [p])
        elif state["pvs"][p]:
            fail("  Physical volume '%s' is already in volume group '%s'" % (p, state["pvs"][p]), 5)
    for p in paths:
        state["pvs"][p] = name
    alphabet = string.ascii_letters + string.digits
    uuid = "".join(random.choice(alphabet) for _ in range(32))
    uuid = "-".join(uuid[a:b] for a, b in ((0, 6), (6, 10), (10, 14), (14, 18), (18, 22), (22, 26), (26, 32)))
    state["vgs"][name] = {"uuid": uuid, "pvs": paths}
    print("  Volume group \"%s\" successfully created" % name)


def lvcreate(state, argv):
    opts, rest = options(argv, {"-y", "--yes", "-Zy"}, {"--type", "-l", "-L", "-n", "-i", "-m", "--name"})
    kind = opts.get("--type", ["linear"])[0]
    name = (opts.get("-n") or opts.get("--name") or [None])[0]
    if not rest or rest[0] not in state["vgs"]:
        fail("  Volume group \"%s\" not found" % (rest[0] if rest else ""), 5)
    vg = rest[0]
    if not name or "%s/%s" % (vg, name) in state["lvs"]:
        fail("  Logical Volume \"%s\" already exists in volume group \"%s\"" % (name, vg), 5)
    defaults = {"linear": (1, 0), "striped": (1, 0), "raid1": (1, 1), "raid5": (2, 0), "raid6": (3, 0), "raid10": (2, 1)}
    if kind not in defaults:
        fail("  Invalid segment type %s" % kind, 3)
    stripes = int(opts.get("-i", [defaults[kind][0]])[0])
    mirrors = int(opts.get("-m", [defaults[kind][1]])[0])
    if kind == "linear":
        stripes = 1
    devices = {"linear": 1, "striped": stripes, "raid1": mirrors + 1, "raid5": stripes + 1,
               "raid6": stripes + 2, "raid10": stripes * (mirrors + 1)}[kind]
    data = {"raid1": 1}.get(kind, stripes)
    if kind == "raid6" and stripes < 3 or kind == "raid5" and stripes < 2 or kind in ("raid1", "raid10") and mirrors < 1:
        fail("  Minimum of %d stripes required for %s." % ({"raid6": 3, "raid5": 2}.get(kind, 2), kind), 3)
    pvs = state["vgs"][vg]["pvs"]
    if devices > len(pvs):
        fail("  Insufficient suitable allocatable extents for logical volume %s: %d devices needed, %d available" % (name, devices, len(pvs)), 5)
    total, free = vg_extents(state, vg), vg_extents(state, vg) - used_extents(state, vg)
    if "-l" in opts:
        m = re.fullmatch(r"(\d+)%(VG|FREE)", opts["-l"][0])
        if m:
            raw = int(m.group(1)) * (total if m.group(2) == "VG" else free) // 100
        else:
            raw = int(opts["-l"][0]) * devices // data
    else:
        raw = -(-int(opts["-L"][0]) * MIB // EXTENT) * devices // data if "-L" in opts else 0
    raw -= raw % devices
    if raw <= 0 or raw > free:
        fail("  Volume group \"%s\" has insufficient free space (%d extents): %d required." % (vg, free, raw), 5)
    state["lvs"]["%s/%s" % (vg, name)] = {"type": kind, "stripes": devices if kind.startswith("raid") else stripes,
                                          "data_stripes": data, "raw": raw, "pvs": pvs[:devices],
                                          "size": raw // devices * data * EXTENT}
    print("  Logical volume \"%s\" created." % name)


def report(state, argv, kind):
    opts, _ = options(argv, {"--nosuffix", "--noheadings"}, {"--reportformat", "--units", "-o"})
    fields = ",".join(opts.get("-o", [""])).split(",")
    rows = []
    if kind == "pv":
        for p, vg in sorted(state["pvs"].items()):
            rows.append({"pv_name": p, "vg_name": vg, "pv_size": state["disks"][p]["size"]})
    elif kind == "vg":
        for vg, g in sorted(state["vgs"].items()):
            rows.append({"vg_name": vg, "vg_uuid": g["uuid"], "vg_size": vg_extents(state, vg) * EXTENT,
                         "vg_free": (vg_extents(state, vg) - used_extents(state, vg)) * EXTENT, "pv_count": len(g["pvs"])})
    else:
        for key, lv in sorted(state["lvs"].items()):
            vg, name = key.split("/")
            rows.append({"lv_name": name, "vg_name": vg, "lv_path": "/dev/" + key, "lv_size": lv["size"],
                         "segtype": lv["type"], "stripes": lv["stripes"], "data_stripes": lv["data_stripes"]})
    rows = [{f: str(r.get(f, "")) for f in fields if f} for r in rows]
    if opts.get("--reportformat", [""])[0] == "json":
        print(json.dumps({"report": [{kind: rows}]}, indent=2))
    else:
        for r in rows:
            print("  " + " ".join(r.values()))


# ---- systemd --------------------------------------------------------------------------------
def read_unit(name):
    path = os.path.join(UNIT_DIR, name)
    if not os.path.isfile(path):
        return None
    unit, section = {}, None
    for line in open(path):
        line = line.strip()
        if line.startswith("[") and line.endswith("]"):
            section = unit.setdefault(line[1:-1], {})
        elif "=" in line and section is not None:
            k, v = line.split("=", 1)
            section[k] = v
    return unit


def unit_command(line):
    return [w.replace("%%", "%").replace("$$", "$") for w in shlex.split(line)]


def start_unit(state, name):
    unit = state["units"].get(name)
    if unit is None:
        fail("Failed to start %s: Unit %s not found." % (name, name), 5)
    if name in state["active"]:
        return
    if name.endswith(".mount"):
        m = unit["Mount"]
        command = ["mount"] + (["-t", m["Type"]] if m.get("Type") else []) + (["-o", m["Options"]] if m.get("Options") else []) + [m["What"], m["Where"]]
        os.makedirs(m["Where"], exist_ok=True)
    else:
        command = unit_command(unit["Service"]["ExecStart"])
    save(state)
    if subprocess.run(command).returncode != 0:
        fail("Job for %s failed because the control process exited with error code." % name, 1)
    state.update(load())
    state["active"].append(name)


def stop_unit(state, name):
    if name not in state["active"]:
        return
    unit = state["units"][name]
    if name.endswith(".mount"):
        for dev, points in state["mounts"].items():
            if unit["Mount"]["Where"] in points:
                points.remove(unit["Mount"]["Where"])
    elif unit.get("Service", {}).get("ExecStop"):
        save(state)
        subprocess.run(unit_command(unit["Service"]["ExecStop"]))
        state.update(load())
    state["active"].remove(name)


def systemctl(state, argv):
    opts, rest = options(argv, {"--now", "-q", "--quiet", "--no-block"}, set())
    verb, names = (rest[0] if rest else "list-units"), [n if "." in n else n + ".service" for n in rest[1:]]
    if verb == "daemon-reload":
        state["units"] = {os.path.basename(p): read_unit(os.path.basename(p)) for p in glob.glob(os.path.join(UNIT_DIR, "*.*"))
                          if os.path.isfile(p)}
    elif verb in ("reboot", "poweroff"):
        state["power"].append(verb)
        state["active"] = []
    elif verb in ("enable", "disable"):
        for n in names:
            unit = read_unit(n)
            if unit is None:
                fail("Failed to %s unit: Unit file %s does not exist." % (verb, n), 1)
            if verb == "enable" and n not in state["enabled"] and unit.get("Install", {}).get("WantedBy"):
                state["enabled"].append(n)
                print("Created symlink /etc/systemd/system/%s.wants/%s" % (unit["Install"]["WantedBy"].split()[0], n))
            elif verb == "disable" and n in state["enabled"]:
                state["enabled"].remove(n)
            if "--now" in opts:
                (start_unit if verb == "enable" else stop_unit)(state, n)
    elif verb in ("start", "stop", "restart"):
        for n in names:
            if verb != "start":
                if n not in state["units"]:
                    fail("Failed to %s %s: Unit %s not loaded." % (verb, n, n), 5)
                stop_unit(state, n)
            if verb != "stop":
                start_unit(state, n)
    elif verb in ("is-active", "is-enabled"):
        states = [("active" if n in state["active"] else "inactive") if verb == "is-active"
                  else ("enabled" if n in state["enabled"] else "disabled") for n in names]
        print("\n".join(states))
        raise_code = 0 if all(s in ("active", "enabled") for s in states) else (3 if verb == "is-active" else 1)
        save(state)
        raise SystemExit(raise_code)
    else:
        fail("Unknown command verb %s." % verb, 1)


# ---- docker ---------------------------------------------------------------------------------
def reference(image):
    return image if ":" in image.split("/")[-1] else image + ":latest"


def docker(state, argv):
    verb, rest = (argv[0] if argv else ""), argv[1:]
    containers, images = state["containers"], state["images"]
    if verb == "run":
        opts, args = options(rest, {"--rm", "-d", "-i", "-t"},
                             {"--name", "-p", "-v", "-e", "--env-file", "--add-host", "--network", "--ip"})
        name = opts.get("--name", ["c" + hashlib.sha1(os.urandom(8)).hexdigest()[:11]])[0]
        if name in containers:
            fail("docker: Error response from daemon: Conflict. The container name \"/%s\" is already in use." % name, 125)
        if not args:
            fail("\"docker run\" requires at least 1 argument.", 125)
        image = reference(args[0])
        if image not in images:
            fail("Unable to find image '%s' locally\ndocker: Error response from daemon: pull access denied for %s." % (image, image), 125)
        for f in opts.get("--env-file", []):
            if not os.path.isfile(f):
                fail("docker: open %s: no such file or directory." % f, 125)
        network = opts.get("--network", ["bridge"])[0]
        if network not in state["networks"]:
            fail("docker: Error response from daemon: network %s not found." % network, 125)
        if "--ip" in opts and network == "bridge":
            fail("docker: Error response from daemon: user specified IP address is supported on user defined networks only.", 125)
        containers[name] = {"image": image, "command": args[1:], "network": network, "ip": opts.get("--ip", [None])[0],
                            "options": {k: v for k, v in opts.items() if k not in ("--name", "--network", "--ip")},
                            "state": "running", "exec": []}
    elif verb == "stop":
        for name in rest:
            if name not in containers:
                fail("Error response from daemon: No such container: %s" % name, 1)
            containers[name]["state"] = "exited"
            if containers[name]["options"].get("--rm"):
                del containers[name]
            print(name)
    elif verb == "rm":
        opts, names = options(rest, {"-f", "--force"}, set())
        for name in names:
            if name not in containers:
                fail("Error response from daemon: No such container: %s" % name, 1)
            if containers[name]["state"] == "running" and not opts:
                fail("Error response from daemon: You cannot remove a running container %s." % name, 1)
            del containers[name]
            print(name)
    elif verb == "exec":
        name = rest[0] if rest else ""
        if name not in containers or containers[name]["state"] != "running":
            fail("Error response from daemon: container %s is not running" % name, 1)
        containers[name]["exec"].append(rest[1:])
    elif verb == "images":
        opts, refs = options(rest, {"-q", "--quiet"}, set())
        for ref, image_id in sorted(images.items()):
            if not refs or reference(refs[0]) == ref:
                print(image_id[7:19] if opts else "%s %s" % (ref, image_id[7:19]))
    elif verb == "load":
        opts, _ = options(rest, set(), {"-i", "--input"})
        path = (opts.get("-i") or opts.get("--input") or [None])[0]
        try:
            with tarfile.open(path) as archive:
                for entry in json.load(archive.extractfile("manifest.json")):
                    image_id = "sha256:" + os.path.basename(entry["Config"]).split(".")[0]
                    for tag in entry.get("RepoTags") or []:
                        images[reference(tag)] = image_id
                        print("Loaded image: %s" % tag)
        except (OSError, KeyError, tarfile.TarError, TypeError) as error:
            fail("Error processing tar file: %s" % error, 1)
    elif verb == "network" and rest[:1] == ["create"]:
        opts, names = options(rest[1:], set(), {"--subnet", "--driver", "-d"})
        if not names:
            fail("\"docker network create\" requires exactly 1 argument.", 1)
        if names[0] in state["networks"]:
            fail("Error response from daemon: network with name %s already exists" % names[0], 1)
        state["networks"][names[0]] = {"subnet": opts.get("--subnet", [None])[0]}
        print(hashlib.sha256(names[0].encode()).hexdigest())
    else:
        fail("docker: '%s' is not a docker command." % verb, 1)


# ---- netplan --------------------------------------------------------------------------------
def netplan(state, argv):
    import yaml
    if argv[:1] != ["apply"]:
        fail("netplan: unknown command %s" % " ".join(argv), 1)
    files = {}
    for directory in ("/lib/netplan", "/etc/netplan", "/run/netplan"):
        for path in glob.glob(os.path.join(directory, "*.yaml")):
            files[os.path.basename(path)] = path

    def merge(a, b):
        if isinstance(a, dict) and isinstance(b, dict):
            return {k: merge(a[k], b[k]) if k in a and k in b else b.get(k, a.get(k)) for k in {**a, **b}}
        return b

    merged = {}
    for name in sorted(files):
        try:
            document = yaml.safe_load(open(files[name])) or {}
        except yaml.YAMLError as error:
            fail("%s: Invalid YAML: %s" % (files[name], error), 1)
        if not isinstance(document.get("network"), dict):
            fail("%s: Error in network definition: expected mapping (check indentation)" % files[name], 1)
        merged = merge(merged, document)
    state["netplan"] = merged


# ---- state ----------------------------------------------------------------------------------
def load():
    path = os.path.join(STATE_DIR, "state.json")
    return json.load(open(path)) if os.path.exists(path) else seed()


def save(state):
    path = os.path.join(STATE_DIR, "state.json")
    with open(path + ".tmp", "w") as f:
        json.dump(state, f, indent=1)
    os.replace(path + ".tmp", path)


def main():
    command, argv = sys.argv[1], sys.argv[2:]
    os.makedirs(STATE_DIR, exist_ok=True)
    handlers = {"lsblk": lsblk, "smartctl": smartctl, "mkfs": mkfs, "mount": mount, "umount": umount, "pvcreate": pvcreate,
                "vgcreate": vgcreate, "lvcreate": lvcreate, "pvs": lambda s, a: report(s, a, "pv"),
                "vgs": lambda s, a: report(s, a, "vg"), "lvs": lambda s, a: report(s, a, "lv"),
                "systemctl": systemctl, "docker": docker, "netplan": netplan, "insert-medium": insert_medium}
    # One command at a time changes the state; systemctl lets the commands it starts take the lock.
    lock = open(os.path.join(STATE_DIR, "lock"), "w")
    if os.environ.get("ELDALIN_STUB_LOCKED") != "1":
        fcntl.flock(lock, fcntl.LOCK_EX)
        os.environ["ELDALIN_STUB_LOCKED"] = "1"
    state = load()
    try:
        handlers[command](state, argv)
    finally:
        save(state)


if __name__ == "__main__":
    main()
