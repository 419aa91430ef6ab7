// Stand-in for the Panasonic PLC that ModbusRtn_Panasonic talks to over a serial port; no PLC is driven.
// It opens a pseudo-terminal, links its line under the port name it is given and under that name in
// capitals (as ModbusRtn_Panasonic opens it), and answers Modbus RTU frames from an in-memory table
// of coils and 16-bit registers: functions 01, 03, 05, 06 and 16, each checked by its CRC. Each answer
// comes after the time that the request and the answer take on a line at the speed the port is set to.
// Linking under /dev needs root. Run by hand: mono PanasonicPlc.exe /dev/ttyUSB7
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace PanasonicPlc
{
    public class ModbusPlc
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private readonly bool[] coils = new bool[65536];
        private readonly ushort[] registers = new ushort[65536];
        private readonly string[] links;
        private readonly int master;
        private readonly int slave;
        private readonly Thread answering;
        private volatile bool running = true;

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);
        [DllImport("libc")]
        private static extern int grantpt(int fd);
        [DllImport("libc")]
        private static extern int unlockpt(int fd);
        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);
        [DllImport("libc")]
        private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")]
        private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")]
        private static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")]
        private static extern uint cfgetospeed(byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string link);
        [DllImport("libc")]
        private static extern int unlink(string path);
        [DllImport("libc")]
        private static extern int mkdir(string path, int mode);

        public ModbusPlc(string portName)
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new InvalidOperationException("no pseudo-terminal: error " + Marshal.GetLastWin32Error());
            string line = Marshal.PtrToStringAnsi(ptsname(master));
            // Kept open here, so that the line stays up while the port is closed and reopened.
            slave = open(line, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            links = new[] { portName, portName.ToUpper() }.Distinct().ToArray();
            foreach (string link in links)
            {
                string folder = link.Substring(0, link.LastIndexOf('/'));
                mkdir(folder, Convert.ToInt32("755", 8));
                unlink(link);
                if (symlink(line, link) != 0)
                    throw new InvalidOperationException("cannot link " + link + ": error " + Marshal.GetLastWin32Error());
            }
            // Each function once, so that the first request is answered as fast as the others.
            byte[] unused;
            foreach (byte[] frame in new[] { WithCrc(1, 0x01, 0, 0, 0, 1), WithCrc(1, 0x03, 0, 0, 0, 1), WithCrc(1, 0x05, 0, 0, 0, 0),
                WithCrc(1, 0x06, 0, 0, 0, 0), WithCrc(1, 0x10, 0, 0, 0, 1, 2, 0, 0) })
                TakeFrame(frame.ToList(), out unused);
            answering = new Thread(Answer) { IsBackground = true };
            answering.Start();
        }

        public void Stop()
        {
            running = false;
            write(slave, new byte[1], (IntPtr)1);
            answering.Join();
            foreach (string link in links)
                unlink(link);
            close(slave);
            close(master);
        }

        private void Answer()
        {
            byte[] chunk = new byte[512];
            List<byte> pending = new List<byte>();
            while (running)
            {
                int count = (int)read(master, chunk, (IntPtr)chunk.Length);
                if (count <= 0)
                {
                    Thread.Sleep(1);
                    continue;
                }
                pending.AddRange(chunk.Take(count));
                byte[] reply;
                int before = pending.Count;
                while (running && TakeFrame(pending, out reply))
                {
                    if (reply != null)
                    {
                        Thread.Sleep(LineTime(before - pending.Count + reply.Length));
                        write(master, reply, (IntPtr)reply.Length);
                    }
                    before = pending.Count;
                }
            }
        }

        // Milliseconds that so many bytes (10 bits each) take at the speed the line is set to.
        private int LineTime(int bytes)
        {
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            int baudRate;
            if (!BaudRates.TryGetValue(cfgetospeed(termios), out baudRate))
                return 0;
            return bytes * 10 * 1000 / baudRate;
        }

        private static readonly Dictionary<uint, int> BaudRates = new Dictionary<uint, int>
        {
            { 9, 1200 }, { 11, 2400 }, { 12, 4800 }, { 13, 9600 }, { 14, 19200 }, { 15, 38400 }, { 4097, 57600 }, { 4098, 115200 }
        };

        private static byte[] Crc(IList<byte> bytes, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }

        private static byte[] WithCrc(params byte[] frame)
        {
            return frame.Concat(Crc(frame, frame.Length)).ToArray();
        }

        // Takes one whole frame off the front of what came in; reply is null when it gets none.
        private bool TakeFrame(List<byte> pending, out byte[] reply)
        {
            reply = null;
            if (pending.Count < 2)
                return false;
            int function = pending[1];
            int length = function == 0x10 ? (pending.Count >= 7 ? 9 + pending[6] : int.MaxValue)
                : function == 0x01 || function == 0x03 || function == 0x05 || function == 0x06 ? 8
                : -1;
            // A function code other than 01, 03, 05, 06 or 16 drops every pending byte and gets no
            // answer in this stub; a Modbus slave answers it with exception code 01.
            if (length < 0)
            {
                pending.Clear();
                return false;
            }
            if (pending.Count < length)
                return false;
            byte[] frame = pending.Take(length).ToArray();
            pending.RemoveRange(0, length);
            byte[] crc = Crc(frame, length - 2);
            if (crc[0] != frame[length - 2] || crc[1] != frame[length - 1])
            {
                pending.Clear();
                return true;
            }
            // Byte 0 is echoed back whatever it is, so every unit address gets an answer,
            // broadcast address 0 included, unlike a Modbus slave, which answers only its own
            // address and never a broadcast.
            int address = frame[2] << 8 | frame[3];
            int quantity = frame[4] << 8 | frame[5];
            switch (function)
            {
                case 0x01:
                    // The quantity is not limited here, while the Modbus standard caps a read at
                    // 2000 coils or 125 registers and answers a larger quantity with exception
                    // code 03.
                    byte[] bits = new byte[(quantity + 7) / 8];
                    for (int i = 0; i < quantity; i++)
                        if (coils[(address + i) & 0xFFFF])
                            bits[i / 8] |= (byte)(1 << (i % 8));
                    reply = WithCrc(new[] { frame[0], frame[1], (byte)bits.Length }.Concat(bits).ToArray());
                    break;
                case 0x03:
                    reply = WithCrc(new[] { frame[0], frame[1], (byte)(quantity * 2) }
                        .Concat(Enumerable.Range(address, quantity).SelectMany(r => new[] { (byte)(registers[r & 0xFFFF] >> 8), (byte)registers[r & 0xFFFF] })).ToArray());
                    break;
                case 0x05:
                    // Here a high byte of 0xFF turns the coil on and any other value turns it off;
                    // under Modbus only FF00 sets a coil and 0000 clears it, and any other value
                    // gets exception code 03.
                    coils[address] = frame[4] == 0xFF;
                    reply = frame;
                    break;
                case 0x06:
                    registers[address] = (ushort)quantity;
                    reply = frame;
                    break;
                case 0x10:
                    for (int i = 0; i < quantity; i++)
                        registers[(address + i) & 0xFFFF] = (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i]);
                    reply = WithCrc(frame.Take(6).ToArray());
                    break;
            }
            return true;
        }

        public static void Main(string[] args)
        {
            string portName = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PANASONIC_PLC_PORT");
            new ModbusPlc(portName);
            Console.WriteLine("Panasonic PLC stand-in answering on " + portName + " and " + portName.ToUpper());
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
