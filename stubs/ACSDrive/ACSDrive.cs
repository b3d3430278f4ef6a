// Stand-in for the ACS servo drive, which is a device and is not rebuilt here.
// `ACSDrive COM<n>` opens a pseudo-terminal, links its slave side as COM<n> in the working
// folder, and answers the commands that arrive on it until it is stopped:
//   <empty>      => OK
//   ?NAME        => the value held for NAME, then OK (DRVMDL is held from the start)
//   NAME=value   => stores "value;" for NAME, then OK
//   anything else => ERR
// Each command ends with CR; each reply line ends with CR LF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ACSDrive
{
    class ACSDrive
    {
        const int O_RDWR = 2, O_NOCTTY = 0x100, TCSANOW = 0;

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)] static extern nint write(int fd, byte[] buffer, nint count);

        static readonly Dictionary<string, string> parameters = new Dictionary<string, string>
        {
            { "DRVMDL", "\"ACS Stand-in Drive\"" },
        };

        static int Main(string[] args)
        {
            string link = args.Length > 0 ? args[0] : "COM1";

            int master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                Console.Error.WriteLine("ACSDrive: unable to open a pseudo-terminal (errno {0})", Marshal.GetLastWin32Error());
                return 1;
            }
            string slaveName = Marshal.PtrToStringAnsi(ptsname(master));

            // Keep the slave side open, and raw, so that the drive stays up between connections
            int slave = open(slaveName, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, TCSANOW, termios);

            File.Delete(link);
            File.CreateSymbolicLink(link, slaveName);
            Console.WriteLine("{0} -> {1}", link, slaveName);

            byte[] buffer = new byte[256];
            StringBuilder command = new StringBuilder();
            nint count;
            while ((count = read(master, buffer, buffer.Length)) > 0)
            {
                foreach (char c in Encoding.ASCII.GetString(buffer, 0, (int) count))
                {
                    if (c == '\r')
                    {
                        byte[] reply = Encoding.ASCII.GetBytes(Answer(command.ToString()));
                        write(master, reply, reply.Length);
                        command.Clear();
                    }
                    else if (c != '\n')
                    {
                        command.Append(c);
                    }
                }
            }
            return 0;
        }

        static string Answer(string command)
        {
            int assignment = command.IndexOf('=');
            if (command.Length == 0)
            {
                return "OK\r\n";
            }
            if (command.StartsWith("?") && parameters.TryGetValue(command.Substring(1), out string value))
            {
                return value + "\r\nOK\r\n";
            }
            if (assignment > 0)
            {
                parameters[command.Substring(0, assignment)] = command.Substring(assignment + 1) + ";";
                return "OK\r\n";
            }
            return "ERR\r\n";
        }
    }
}
