/*
 * Runs ModbusRtn_Panasonic against ModbusPlc on a pseudo-terminal. xUnit creates a new class
 * instance for each test, so each test gets its own ModbusPlc with zeroed tables, and Dispose
 * stops it and removes its links. Values are written with the write methods and read back with the
 * matching read methods, which checks the register layout of 32-bit and float values and the bit
 * packing of coils. The last two tests cover two ports at once and a port name that has nothing
 * behind it.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using DrariRia;
using PanasonicPlc;
using Xunit;

namespace HM.Tests
{
    // ModbusRtn_Panasonic against the PLC stand-in on a pseudo-terminal, which answers in the time the
    // frames take at 9600 baud. The port name comes from the setting PANASONIC_PLC_PORT; the test
    // command preloads ptymodem.so so that Mono can open the line.
    public class ModbusRtnPanasonicTests : IDisposable
    {
        /// <summary>
        /// The same setting that ModbusPlc.Main falls back to; the constructor fails the test early
        /// when it is empty.
        /// </summary>
        private readonly string port = Environment.GetEnvironmentVariable("PANASONIC_PLC_PORT");
        private readonly ModbusPlc plc;

        public ModbusRtnPanasonicTests()
        {
            Assert.False(string.IsNullOrEmpty(port), "PANASONIC_PLC_PORT is not set");
            plc = new ModbusPlc(port);
        }

        public void Dispose()
        {
            plc.Stop();
        }

        [Fact]
        public void WordsWrittenAreReadBack()
        {
            ModbusRtn_Panasonic modbus = new ModbusRtn_Panasonic(port, "9600", "One", "None", "8");
            List<string> info = new List<string>();
            modbus.InfoEvent += (sender, e) => info.Add(e);

            Assert.True(modbus.Wuint16(100, 1, 0x1311));
            Assert.True(modbus.Wuint16(101, 1, 65535));
            Assert.Equal(new ushort[] { 0x1311, 65535 }, modbus.Ruint16(100, 1, 2));
            // A read of 30 registers also covers untouched addresses, which read 0 because each
            // ModbusPlc starts with a zeroed table.
            Assert.Equal(new ushort[] { 0x1311, 65535 }.Concat(new ushort[28]), modbus.Ruint16(100, 1, 30));
            Assert.True(modbus.Wint16(300, 1, -12345));
            Assert.Equal(new short[] { -12345 }, modbus.Rint16(300, 1, 1));

            // A 32-bit value takes two registers, so the writes at 400 and 402 do not overlap; the
            // later read of 100 shows that these writes left register 100 alone.
            Assert.True(modbus.Wuint32(400, 1, 70000));
            Assert.True(modbus.Wint32(402, 1, -100000));
            Assert.Equal(new ushort[] { 0x1311 }, modbus.Ruint16(100, 1, 1));
            Assert.Equal(new uint[] { 70000, unchecked((uint)-100000) }, modbus.Ruint32(400, 1, 2));
            Assert.Equal(new[] { 70000, -100000 }, modbus.Rint32(400, 1, 2));
            Assert.True(modbus.Wfloat(404, 1, -3.25f));
            Assert.Equal(new[] { -3.25f }, modbus.Rfloat(404, 1, 1));

            Assert.Empty(info);
            modbus.Close();
        }

        [Fact]
        public void BitsWrittenAreReadBackAcrossAByte()
        {
            // This overload takes the serial settings as typed values instead of strings.
            ModbusRtn_Panasonic modbus = new ModbusRtn_Panasonic(port, 9600, StopBits.One, Parity.None, 8);

            Assert.True(modbus.Wbite(10, 1, true));
            Assert.True(modbus.Wbite(12, 1, true));
            Assert.True(modbus.Wbite(17, 1, true));
            Assert.True(modbus.Wbite(19, 1, true));
            // Coil 19 is set and then cleared, which shows that a write of false takes effect.
            Assert.True(modbus.Wbite(19, 1, false));
            Assert.True(modbus.Wbite(300, 1, true));

            bool[] bits = modbus.Rbite(10, 1, 10);
            // A read of 10 coils from 10 gives true at 0, 2 and 7 (coils 10, 12 and 17). Indexes
            // up to 15 are also checked, so Rbite has to give at least 16 values, and the ones
            // past 9 have to be false.
            Assert.Equal(new[] { 0, 2, 7 }, Enumerable.Range(0, 16).Where(i => bits[i]));
            Assert.True(modbus.Rbite(300, 1, 1)[0]);
            modbus.Close();
        }

        [Fact]
        public void TwoPorts_TalkToTheirOwnPlc()
        {
            // A second ModbusPlc under the port name plus "1" has its own coil and register
            // tables, so each port reads back only its own write.
            ModbusPlc second = new ModbusPlc(port + "1");
            try
            {
                ModbusRtn_Panasonic first = new ModbusRtn_Panasonic(port, "9600", "One", "None", "8");
                ModbusRtn_Panasonic other = new ModbusRtn_Panasonic(port + "1", "9600", "One", "None", "8");

                Assert.True(first.Wuint16(100, 1, 7));
                Assert.True(other.Wuint16(100, 1, 9));
                Assert.Equal(new ushort[] { 7 }, first.Ruint16(100, 1, 1));
                Assert.Equal(new ushort[] { 9 }, other.Ruint16(100, 1, 1));
                first.Close();
                other.Close();
            }
            finally
            {
                second.Stop();
            }
        }

        [Fact]
        public void APortTheMachineLacks_ReadsZerosWritesNothingAndReportsTheFailureToOpen()
        {
            // Nothing is linked under this name: reads give zeros and writes give false, and the
            // failure to open is reported only when Close raises InfoEvent with the IOException
            // text.
            ModbusRtn_Panasonic modbus = new ModbusRtn_Panasonic(port + "9", "9600", "One", "None", "8");
            List<string> info = new List<string>();
            modbus.InfoEvent += (sender, e) => info.Add(e);

            Assert.Equal(new ushort[] { 0, 0 }, modbus.Ruint16(100, 1, 2));
            Assert.Equal(new[] { 0 }, modbus.Rint32(400, 1, 1));
            Assert.DoesNotContain(true, modbus.Rbite(10, 1, 8));
            Assert.False(modbus.Wuint16(100, 1, 7));
            Assert.False(modbus.Wint32(402, 1, 7));
            Assert.False(modbus.Wbite(10, 1, true));
            Assert.Empty(info);

            modbus.Close();
            Assert.Contains(info, message => message.StartsWith("System.IO.IOException"));
        }
    }
}
