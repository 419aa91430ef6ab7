/*
 * Sends Modbus RTU requests over a serial port. Each method builds a frame (station, function
 * code, big-endian address and count or value), appends Crcchecking's CRC16 and writes it. It then
 * sleeps and polls WaitReply for the expected length. The reply's CRC and function code are
 * checked before decoding. SerialPort objects sit in a static dictionary keyed by upper-case name,
 * so instances on one port share its object and open state. While the name isn't listed by the
 * system, reads return default-filled arrays and writes return false without traffic. Errors reach
 * callers only as text through InfoEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;

namespace DrariRia
{
    public class ModbusRtn_Panasonic
    {
        /// <summary>
        /// Being static, the dictionary is shared by all instances. It is only reached through
        /// Serialport1, which locks on it while looking up or adding an entry.
        /// </summary>
        private static readonly Dictionary<string, SerialPort> Serialports = new Dictionary<string, SerialPort>();//各串口号的串口对象

        /// <summary>
        /// 对象串口，同一串口号的对象共用
        /// </summary>
        private SerialPort Serialport1
        {
            get
            {
                // The lock covers only lookup and insertion; configuring and opening happen later
                // in Serialport, outside it. The first access for a name stores a new,
                // unconfigured SerialPort.
                lock (Serialports)
                {
                    if (!Serialports.ContainsKey(Portname))
                    {
                        Serialports.Add(Portname, new SerialPort());
                    }
                    return Serialports[Portname];
                }
            }
        }

        /// <summary>
        /// 信息通讯
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void InfoEventHandler(object sender, string e);
        /// <summary>
        /// 信息通讯
        /// </summary>
        public event InfoEventHandler InfoEvent;
        /// <summary>
        /// 信息通讯
        /// </summary>
        /// <param name="e"></param>
        protected void OutInfoEvent(string e)
        {
            // Raised only when a handler is attached. Otherwise the message, usually an
            // exception's ToString text, is dropped.
            if (InfoEvent != null)
            {
                InfoEvent(this, e);
            }
        }

        /// <summary>
        /// The constructor captures these settings. Serialport copies them onto the shared port
        /// only when it opens it, so an instance created with other settings for an already open
        /// port does not change that port.
        /// </summary>
        private string Portname { get; set; }
        private int BaudRate { get; set; }

        private StopBits StopBits { get; set; }
        private Parity Parity { get; set; }
        private int DataBits { get; set; }
        /// <summary>
        /// Matching is exact and case-sensitive. "Odd", "Even", "Mark" and "Space" map to their
        /// Parity values; any other text, including "odd" or null, gives Parity.None.
        /// </summary>
        private Parity GetSelectedParity(string parity)
        {
            switch (parity)
            {
                case "Odd":
                    return Parity.Odd;
                case "Even":
                    return Parity.Even;
                case "Mark":
                    return Parity.Mark;
                case "Space":
                    return Parity.Space;
            }
            return Parity.None;
        }

        // 获取选中的停止位  
        private StopBits GetSelectedStopBits(string stopbits)
        {
            switch (stopbits)
            {
                case "One":
                    return StopBits.One;
                case "OnePointFive":
                    return StopBits.OnePointFive;
                case "Two":
                    return StopBits.Two;
                default:
                    return StopBits.One;
            }
        }
        /// <summary>
        /// Set at construction from SerialPort.GetPortNames, and refreshed whenever Serialport is
        /// read while the port is open. While false, every read and write method skips all port
        /// traffic.
        /// </summary>
        private bool portExists = false;

        /// <summary>
        /// 开启串口
        /// </summary>
        /// <param name="com">COM号：如 "COM1"</param>
        /// <param name="BaudRate">波特率,如:9600</param>
        /// <param name="stopbits">停止位,如：Two</param>
        /// <param name="parity">检验位,如：None</param>
        /// <param name="databites">数据位,如：8</param>

        public ModbusRtn_Panasonic(string com, string BaudRate, string stopbits, string parity, string databites)
        {
            try
            {
                // Upper-casing lets "com1" match the upper-cased system names below and share the
                // same dictionary key in Serialport1.
                Portname = com.ToUpper();
                // int.Parse throws FormatException for text such as "" or "9600 baud". The catch
                // reports it through InfoEvent, and portExists keeps its false default, so no
                // request is ever sent.
                this.BaudRate = int.Parse(BaudRate);
                StopBits = GetSelectedStopBits(stopbits);
                Parity = GetSelectedParity(parity);
                DataBits = int.Parse(databites);

                string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
                for (int i = 0; i < portNames.Length; i++)
                {
                    portNames[i] = portNames[i].ToUpper();
                }

                // portExists only says the name is listed; it stays true even if opening fails. In
                // that case each request retries the open through Serialport, and any failure
                // there or in Write is reported through InfoEvent.
                portExists = (portNames.Contains(Portname));
                // Reading Serialport already configures and opens the shared port if it is closed.
                // The explicit Open below runs only when that attempt failed, and a second failure
                // lands in the catch.
                Serialport.DataReceived += Serportrece;
                if (!Serialport.IsOpen)
                {
                    Serialport.Open();
                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
        }

        /// <summary>
        /// 开启串口
        /// </summary>
        /// <param name="com">COM号：如 "COM1"</param>
        /// <param name="BaudRate">波特率,如:9600</param>
        /// <param name="stopbits">停止位,如：Two</param>
        /// <param name="parity">检验位,如：None</param>
        /// <param name="databites">数据位,如：8</param>

        public ModbusRtn_Panasonic(string com, int BaudRate, StopBits stopbits, Parity parity, int databites)
        {
            try
            {
                // Same steps as the string constructor, minus parsing. Values are stored as given
                // and are only checked by SerialPort when Serialport applies them.
                Portname = com.ToUpper();
                this.BaudRate = BaudRate;
                StopBits = stopbits;
                Parity = parity;
                DataBits = databites;

                string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
                for (int i = 0; i < portNames.Length; i++)
                {
                    portNames[i] = portNames[i].ToUpper();
                }

                portExists = (portNames.Contains(Portname));
                Serialport.DataReceived += Serportrece;
                if (!Serialport.IsOpen)
                {
                    Serialport.Open();
                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
        }


        /// <summary>
        /// 串口接收
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Serportrece(object sender, SerialDataReceivedEventArgs e)
        {
        }

        /// <summary>
        /// 默认Modbus串口
        /// </summary>
        private SerialPort Serialport
        {
            get
            {
                // A closed shared port gets this instance's settings and is opened. An open port
                // keeps its settings, and only the port-name listing is checked again. An open
                // failure, such as another process holding the port, is reported, and the closed
                // object is still returned, so the caller's next Write or Read throws.
                try
                {
                    if (!Serialport1.IsOpen)
                    {
                        Serialport1.DataBits = DataBits;
                        Serialport1.BaudRate = BaudRate;
                        Serialport1.PortName = Portname;
                        Serialport1.StopBits = StopBits;
                        Serialport1.Parity = Parity;
                        Serialport1.Open();
                        return Serialport1;
                    }

                    string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
                    for (int i = 0; i < portNames.Length; i++)
                    {
                        portNames[i] = portNames[i].ToUpper();
                    }

                    // Refreshing here means a port that disappears from the system list stops
                    // further requests from this instance.
                    portExists = (portNames.Contains(Portname.ToUpper()));
                }
                catch (Exception e)
                {
                    OutInfoEvent(e.ToString());
                }
                return Serialport1;
            }
        }

        /// <summary>
        /// 关闭Modbus串口
        /// </summary>
        public void Close()
        {
            // Removes this instance's handler, then closes the shared port. That also closes it
            // for every other instance using the same name. The dictionary entry stays, so a later
            // Serialport access reopens it.
            Serialport1.DataReceived -= Serportrece;
            Serialport?.Close();
        }

        /// <summary>
        /// 地址数据分解
        /// </summary>
        /// <param name="_data"></param>
        /// <returns></returns>
        private byte[] Bytearr(int _data)
        {
            // Returns two bytes, high first, as Modbus frames expect. For 300 (0x012C),
            // BitConverter gives 2C 01 00 00 on a little-endian machine, and indexes Length-3 and
            // Length-4 pick 01 and 2C. Bits above 16 are dropped.
            var data = new byte[2];
            try
            {
                byte[] buffer = BitConverter.GetBytes(_data);
                if (_data > 255)
                {
                    data[0] = buffer[buffer.Length - 3];
                    data[1] = buffer[buffer.Length - 4];
                }
                // Values up to 255, including negative ones, give 00 followed by the lowest byte.
                // For example, 5 becomes 00 05 and -1 becomes 00 FF.
                if (!(_data > 255))
                {
                    data[0] = 0;
                    data[1] = buffer[0];
                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
            return data;
        }

        /// <summary>
        /// CRC16校验
        /// </summary>
        /// <param name="instructions"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public byte[] Crcchecking(Byte[] instructions, UInt32 start, UInt32 length)
        {
            // Modbus CRC16. It starts at 0xFFFF, XORs each byte into the low bits, then shifts
            // right eight times, XORing 0xA001 whenever the bit shifted out is 1. The value never
            // exceeds 0xFFFF, so of the four little-endian bytes returned, [0] is the low byte
            // (sent first), [1] the high byte, and the rest are zero.
            UInt32 ii, jj;
            UInt32 rtn = 0xFFFF;
            try
            {
                // length becomes an end index, so bytes from start through start + length - 1 are
                // covered. A range past the array throws IndexOutOfRangeException; the empty catch
                // swallows it and the CRC of the bytes processed so far is returned.
                length = start + length;
                for (ii = start; ii < length; ii++)
                {
                    rtn = rtn ^ instructions[ii];
                    for (jj = 0; jj < 8; jj++)
                    {
                        if ((rtn & 0x01) == 1)
                        {
                            rtn = (rtn >> 1) ^ 0xA001;
                        }
                        else
                        {
                            rtn = rtn >> 1;
                        }
                    }
                }
            }
            catch
            {

            }
            return BitConverter.GetBytes(rtn);
        }

        /// <summary>
        /// 等待应答收齐，最多1秒
        /// </summary>
        /// <param name="length">应答字节数</param>
        private void WaitReply(int length)
        {
            // Polls every 10 ms for at most 100 rounds, about one second after the caller's own
            // sleep. It returns early once at least length bytes are buffered. It never reads, so
            // callers still see whatever count arrived, which may be short.
            SerialPort port = Serialport;
            for (int i = 0; i < 100 && port.BytesToRead < length; i++)
            {
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// 读取2字节16位无符号整型
        /// </summary>
        /// <param name="_addr">PLC地址</param>
        /// <param name="_stand">站号</param>
        /// <param name="_len">长度</param>
        /// <returns></returns>
        public UInt16[] Ruint16(int _addr, byte _stand, int _len)
        {
            // Always has _len entries. Entries stay 0 when the port isn't listed, no reply comes,
            // the CRC fails or the function code differs. If the reply's byte count holds more
            // than _len registers, the write past the array throws and is reported.
            var rtnValue = new UInt16[_len];
            // Only the first 8 bytes of this 20-byte buffer are sent.
            byte[] Instruction = new byte[20];

            try
            {

                if (portExists)
                {
                    Instruction[0] = _stand;//站号
                    Instruction[1] = 0x03;//功能码
                    // Bytearr is called once per byte. Address and register count each go out high
                    // byte first, so address 300 is sent as 01 2C.
                    Instruction[2] = Bytearr(_addr)[0];//地址高位
                    Instruction[3] = Bytearr(_addr)[1];//地址低位
                    Instruction[4] = Bytearr(_len)[0];//长度
                    Instruction[5] = Bytearr(_len)[1];//长度
                    // The CRC covers the six header bytes and is appended low byte first, as
                    // Modbus RTU requires.
                    Instruction[6] = Crcchecking(Instruction, 0, 6)[0];//校验CRC16
                    Instruction[7] = Crcchecking(Instruction, 0, 6)[1];//校验CRC16
                    Serialport.Write(Instruction, 0, 8);
                    Thread.Sleep(30);//时间优化
                    // A reply holds station, function code, byte count, two bytes per register and
                    // two CRC bytes, so _len = 2 expects 9 bytes.
                    WaitReply(5 + _len * 2);//等待应答
                    // Everything buffered is taken as one reply, including any bytes left from an
                    // earlier exchange.
                    int count = Serialport.BytesToRead;
                    byte[] values = new byte[count];//创建读取的对象
                    // Five bytes or fewer cannot hold register data. A Modbus exception reply is
                    // exactly five bytes, so it is ignored here and the array stays zero.
                    if (count > 5)
                    {
                        Serialport.Read(values, 0, count);

                        // The received CRC is the last two bytes: low at count-2, high at count-1.
                        // It is compared with a CRC computed over everything before them.
                        byte crc = values[count - 1];
                        byte crc2 = values[count - 2];
                        byte[] crc3 = Crcchecking(values, 0, (uint)(count - 2));
                        if (crc == crc3[1] && crc2 == crc3[0])
                        {
                            byte functionCode = values[1];//功能码
                            if (functionCode == 0x03)
                            {
                                // cnt is the reply's byte count. Each register is rebuilt
                                // big-endian, so bytes 01 2C give 300.
                                byte cnt = values[2];
                                for (int i = 0; i < cnt / 2; i++)
                                {
                                    rtnValue[i] = (ushort)((values[i * 2 + 3] << 8) | values[i * 2 + 4]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }

            return rtnValue;
        }
        /// <summary>
        /// 读取2字节16位有符号整型
        /// </summary>
        /// <param name="_addr">PLC地址</param>
        /// <param name="_stand">站号</param>
        /// <param name="_len">长度</param>
        /// <returns></returns>
        public Int16[] Rint16(int _addr, byte _stand, int _len)
        {
            var rtnValue = new Int16[_len];
            byte[] Instruction = new byte[20];

            try
            {

                if (portExists)
                {
                    Instruction[0] = _stand;//站号
                    Instruction[1] = 0x03;//功能码
                    Instruction[2] = Bytearr(_addr)[0];//地址高位
                    Instruction[3] = Bytearr(_addr)[1];//地址低位
                    Instruction[4] = Bytearr(_len)[0];//长度
                    Instruction[5] = Bytearr(_len)[1];//长度
                    Instruction[6] = Crcchecking(Instruction, 0, 6)[0];//校验CRC16
                    Instruction[7] = Crcchecking(Instruction, 0, 6)[1];//校验CRC16
                    Serialport.Write(Instruction, 0, 8);
                    Thread.Sleep(30);//时间优化
                    WaitReply(5 + _len * 2);//等待应答
                    int count = Serialport.BytesToRead;
                    byte[] values = new byte[count];//创建读取的对象
                    if (count > 5)
                    {
                        Serialport.Read(values, 0, count);

                        byte crc = values[count - 1];
                        byte crc2 = values[count - 2];
                        byte[] crc3 = Crcchecking(values, 0, (uint)(count - 2));
                        if (crc == crc3[1] && crc2 == crc3[0])
                        {
                            byte functionCode = values[1];//功能码
                            if (functionCode == 0x03)
                            {
                                byte cnt = values[2];
                                for (int i = 0; i < cnt / 2; i++)
                                {
                                    // The short cast reads the 16 bits as two's complement, so
                                    // bytes FF FE give -2 instead of 65534.
                                    rtnValue[i] = (short)((values[i * 2 + 3] << 8) | values[i * 2 + 4]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }

            return rtnValue;
        }
        /// <summary>
        /// 读取4字节16位无符号整型
        /// </summary>
        /// <param name="_addr"></param>
        /// <param name="_stand"></param>
        /// <param name="_length"></param>
        /// <returns></returns>
        public UInt32[] Ruint32(int _addr, byte _stand, int _length)
        {
            // Each 32-bit value spans two registers. The request asks for twice _length registers,
            // and the reply should carry 5 + 4 × _length bytes, e.g. 13 for _length = 2.
            var registerCount = _length * 2;
            var getValue = new UInt32[_length];
            byte[] Instruction = new byte[20];
            try
            {
                if (portExists)
                {
                    Instruction[0] = _stand;//站号
                    Instruction[1] = 0x03;//功能码
                    Instruction[2] = Bytearr(_addr)[0];//地址高位
                    Instruction[3] = Bytearr(_addr)[1];//地址低位
                    Instruction[4] = Bytearr(registerCount)[0];//长度
                    Instruction[5] = Bytearr(registerCount)[1];//长度
                    Instruction[6] = Crcchecking(Instruction, 0, 6)[0];//校验CRC16
                    Instruction[7] = Crcchecking(Instruction, 0, 6)[1];//校验CRC16
                    Serialport.Write(Instruction, 0, 8);
                    Thread.Sleep(30);//时间优化
                    WaitReply(5 + registerCount * 2);//等待应答
                    int count = Serialport.BytesToRead;
                    byte[] values = new byte[count];//创建读取的对象
                    if (count > 5)
                    {
                        Serialport.Read(values, 0, count);

                        byte crc = values[count - 1];
                        byte crc2 = values[count - 2];
                        byte[] crc3 = Crcchecking(values, 0, (uint)(count - 2));
                        if (crc == crc3[1] && crc2 == crc3[0])
                        {
                            byte functionCode = values[1];//功能码
                            if (functionCode == 0x03)
                            {
                                byte cnt = values[2];
                                for (int i = 0; i < cnt / 4; i++)
                                {
                                    // Register order is low word first, each register high byte
                                    // first. Registers 0001 and 0002 arrive as 00 01 00 02; this
                                    // array becomes 01 00 02 00, which little-endian BitConverter
                                    // reads as 0x00020001 = 131073.
                                    byte[] byts = { values[4 + i * 4], values[3 + i * 4], values[6 + i * 4], values[5 + i * 4] };
                                    getValue[i] = BitConverter.ToUInt32(byts, 0);
                                }
                            }
                        }
                    }

                }
            }

            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
            return getValue;
        }
        /// <summary>
        /// 读取4字节16位有符号整型
        /// </summary>
        /// <param name="_addr"></param>
        /// <param name="_stand"></param>
        /// <param name="_length"></param>
        /// <returns></returns>
        public Int32[] Rint32(int _addr, byte _stand, int _length)
        {
            var registerCount = _length * 2;
            var getValue = new Int32[_length];
            byte[] Instruction = new byte[20];
            try
            {
                if (portExists)
                {
                    Instruction[0] = _stand;//站号
                    Instruction[1] = 0x03;//功能码
                    Instruction[2] = Bytearr(_addr)[0];//地址高位
                    Instruction[3] = Bytearr(_addr)[1];//地址低位
                    Instruction[4] = Bytearr(registerCount)[0];//长度
                    Instruction[5] = Bytearr(registerCount)[1];//长度
                    Instruction[6] = Crcchecking(Instruction, 0, 6)[0];//校验CRC16
                    Instruction[7] = Crcchecking(Instruction, 0, 6)[1];//校验CRC16
                    // Clears bytes left from an earlier exchange, so BytesToRead counts only this
                    // reply. Among the read methods shown, only this one discards first.
                    Serialport.DiscardInBuffer();
                    Serialport.Write(Instruction, 0, 8);
                    Thread.Sleep(30);//时间优化
                    WaitReply(5 + registerCount * 2);//等待应答
                    int count = Serialport.BytesToRead;

                    byte[] values = new byte[count];//创建读取的对象
                    if (count > 5)
                    {
                        Serialport.Read(values, 0, count);
                        byte crc = values[count - 1];
                        byte crc2 = values[count - 2];
                        byte[] crc3 = Crcchecking(values, 0, (uint)(count - 2));

                        if (crc == crc3[1] && crc2 == crc3[0])
                        {
                            byte functionCode = values[1];//功能码
                            if (functionCode == 0x03)
                            {
                                byte cnt = values[2];
                                for (int i = 0; i < cnt / 4; i++)
                                {
                                    byte[] byts = { values[4 + i * 4], values[3 + i * 4], values[6 + i * 4], values[5 + i * 4] };
                                    // Same word order as Ruint32, with the 32 bits read as two's
                                    // complement.
                                    getValue[i] = BitConverter.ToInt32(byts, 0);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
            return getValue;
        }
        /// <summary>
        /// 读取4字节32位浮点型
        /// </summary>
        /// <param name="_addr"></param>
        /// <param name="_stand"></param>
        /// <param name="_length"></param>
        /// <returns></returns>
        public float[] Rfloat(int _addr, byte _stand, int _length)
        {
            var registerCount = _length * 2;
            var getValue = new float[_length];
            byte[] Instruction = new byte[20];
            try
            {
                if (portExists)
                {
                    Instruction[0] = _stand;//站号
                    Instruction[1] = 0x03;//功能码
                    Instruction[2] = Bytearr(_addr)[0];//地址高位
                    Instruction[3] = Bytearr(_addr)[1];//地址低位
                    Instruction[4] = Bytearr(registerCount)[0];//长度
                    Instruction[5] = Bytearr(registerCount)[1];//长度
                    Instruction[6] = Crcchecking(Instruction, 0, 6)[0];//校验CRC16
                    Instruction[7] = Crcchecking(Instruction, 0, 6)[1];//校验CRC16
                    Serialport.Write(Instruction, 0, 8);
                    Thread.Sleep(30);//时间优化
                    WaitReply(5 + registerCount * 2);//等待应答
                    int count = Serialport.BytesToRead;
                    byte[] values = new byte[count];//创建读取的对象
                    if (count > 5)
                    {
                        Serialport.Read(values, 0, count);
                        byte crc = values[count - 1];
                        byte crc2 = values[count - 2];
                        byte[] crc3 = Crcchecking(values, 0, (uint)(count - 2));

                        if (crc == crc3[1] && crc2 == crc3[0])
                        {
                            byte functionCode = values[1];//功能码
                            if (functionCode == 0x03)
                            {
                                byte cnt = values[2];
                                for (int i = 0; i < cnt / 4; i++)
                                {
                                    byte[] byts = { values[4 + i * 4], values[3 + i * 4], values[6 + i * 4], values[5 + i * 4] };
                                    // Same word order; the four bytes are read as an IEEE 754
                                    // single. Registers 0000 then 3F80 give array 00 00 80 3F,
                                    // which reads as 1.0.
                                    getValue[i] = BitConverter.ToSingle(byts, 0);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
            return getValue;
        }
        /// <summary>
        /// 读取bite位
        /// </summary>
        /// <param name="_addr"></param>
        /// <param name="_stand"></param>
        /// <param name="_length"></param>
        /// <returns></returns>
        public bool[] Rbite(int _addr, byte _stand, int _length)
        {
            // Always 1000 entries, whatever _length is. Only eight times the reply's byte count
            // are filled, so a request for 10 coils fills 16 slots, and the last six hold padding
            // bits.
            var getValue = new bool[1000];
            byte[] Instruction = new byte[20];

            try
            {
                if (portExists)
                {
                    Instruction[0] = _stand;//站号
                    // Function 0x01 reads coils, and _length counts coils, not bytes.
                    Instruction[1] = 0x01;//功能码
                    Instruction[2] = Bytearr(_addr)[0];//地址高位
                    Instruction[3] = Bytearr(_addr)[1];//地址低位
                    Instruction[4] = Bytearr(_length)[0];//长度
                    Instruction[5] = Bytearr(_length)[1];//长度
                    Instruction[6] = Crcchecking(Instruction, 0, 6)[0];//校验CRC16
                    Instruction[7] = Crcchecking(Instruction, 0, 6)[1];//校验CRC16
                    Serialport.Write(Instruction, 0, 8);
                    Thread.Sleep(30);//时间优化
                    // Coils are packed eight per byte, so 10 coils need (10 + 7) / 8 = 2 data
                    // bytes and a 7-byte reply.
                    WaitReply(5 + (_length + 7) / 8);//等待应答
                    int count = Serialport.BytesToRead;
                    byte[] values = new byte[count];//创建读取的对象
                    if (count > 5)
                    {
                        Serialport.Read(values, 0, count);

                        byte crc = values[count - 1];
                        byte crc2 = values[count - 2];
                        byte[] crc3 = Crcchecking(values, 0, (uint)(count - 2));
                        if (crc == crc3[1] && crc2 == crc3[0])
                        {
                            byte cnt = values[2];
                            byte functionCode = values[1];//功能码
                            if (functionCode == 0x01)
                            {
                                for (int i = 0; i < cnt; i++)
                                {
                                    for (int j = 0; j < 8; j++)
                                    {
                                        // Bit j of data byte i, counted from the least significant
                                        // bit, goes to index i * 8 + j. A data byte of 0x05 sets
                                        // indexes 0 and 2.
                                        getValue[i * 8 + j] = ((values[i + 3] & Convert.ToInt16(Math.Pow(2, j))) == Convert.ToInt16(Math.Pow(2, j)));
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
            return getValue;
        }

        /// <summary>
        /// 写bit位
        /// </summary>
        /// <param name="_addr">地址</param>
        /// <param name="_stand">站号</param>
        /// <param name="_bool">开关</param>
        /// <returns></returns>
        public bool Wbite(int _addr, byte _stand, bool _bool)
        {
            var issuccess = false;
            byte _value = 0;
            byte[] Instruction = new byte[20];

            if (portExists)
            {
                // Same split as Bytearr, done inline. Above 255, the high byte comes from index
                // Length-3 and the low from Length-4; otherwise the high byte is 00 and the low
                // byte is the value.
                byte[] addressBytes = BitConverter.GetBytes(_addr);

                byte addr_l = 0;
                byte addr_h = 1;
                try
                {
                    if (_addr > 255)
                    {
                        addr_h = addressBytes[addressBytes.Length - 3];
                        addr_l = addressBytes[addressBytes.Length - 4];
                    }
                    if (!(_addr > 255))
                    {
                        addr_h = 0;
                        addr_l = addressBytes[0];
                    }
                    // _value stays 0 for false. Modbus function 0x05 takes FF00 as on and 0000 as
                    // off.
                    if (_bool)
                    {
                        _value = 0xFF;
                    }
                    Instruction[0] = _stand;//站号
                    Instruction[1] = 0x05;//功能码
                    Instruction[2] = addr_h;//地址高位
                    Instruction[3] = addr_l;//地址低位
                    Instruction[4] = _value;//开关:FF00为开,0000为关
                    Instruction[5] = 0x00;//开关低位
                    Instruction[6] = Crcchecking(Instruction, 0, 6)[0];//校验CRC16
                    Instruction[7] = Crcchecking(Instruction, 0, 6)[1];//校验CRC16
                    Serialport.Write(Instruction, 0, 8);
                    Thread.Sleep(30);//时间优化
                    // A successful 0x05 reply echoes the 8-byte request. Success here only needs a
                    // valid CRC and function code 0x05, not a matching address or value.
                    WaitReply(8);//等待应答
                    int count = Serialport.BytesToRead;
                    byte[] values = new byte[count];//创建读取的对象
                    if (count > 5)
                    {
                        Serialport.Read(values, 0, count);

                        byte crc = values[count - 1];
                        byte crc2 = values[count - 2];
                        byte[] crc3 = Crcchecking(values, 0, (uint)(count - 2));
                        if (crc == crc3[1] && crc2 == crc3[0])
                        {
                            byte functionCode = values[1];//功能码
                            if (functionCode == 0x05)
                            {
                                issuccess = true;
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    OutInfoEvent(e.ToString());
                }

            }

            return issuccess;
        }
        /// <summary>
        /// 写2字节16位有符号整型
        /// </summary>
        /// <param name="_addr">地址</param>
        /// <param name="_stand">站号</param>
        /// <param name="_data">数据</param>
        /// <returns></returns>
        public bool Wint16(int _addr, byte _stand, Int16 _data)
        {
            var issuccess = false;
            try
            {
                if (portExists)
                {
                    // Replies are read into this fixed 1000-byte buffer. A count above 1000 makes
                    // Read throw, which is reported, and false is returned.
                    var buffer = new byte[1000];
                    byte addr_l = 0;
                    byte addr_h = 1;
                    byte[] Instruction = new byte[20];
                    byte[] addressBytes = BitConverter.GetBytes(_addr);
                    if (_data < 32767 || _data > -32767)
                    {
                        if (_addr > 255)
                        {
                            addr_h = addressBytes[addressBytes.Length - 3];
                            addr_l = addressBytes[addressBytes.Length - 4];
                        }
                        if (!(_addr > 255))
                        {
                            addr_h = 0;
                            addr_l = addressBytes[0];
                        }
                        // BitConverter gives the value little-endian, so byteWord[1] is the high
                        // byte and goes first: -2 is sent as FF FE.
                        var byteWord = BitConverter.GetBytes(_data);

                        Instruction[0] = _stand;//站号
                        Instruction[1] = 0x06;//功能码
                        Instruction[2] = addr_h;//地址高位
                        Instruction[3] = addr_l;//地址低位
                        Instruction[4] = byteWord[1];//值高位
                        Instruction[5] = byteWord[0];//值低位
                        Instruction[6] = Crcchecking(Instruction, 0, 6)[0];//校验CRC16
                        Instruction[7] = Crcchecking(Instruction, 0, 6)[1];//校验CRC16
                        Serialport.Write(Instruction, 0, 8);
                        Thread.Sleep(30);//时间优化
                        // A successful 0x06 reply echoes the 8-byte request, so the wait targets 8
                        // bytes.
                        WaitReply(8);//等待应答


                        int count = Serialport.BytesToRead;
                        Serialport.Read(buffer, 0, count);

                        if (count > 5)
                        {
                            byte crc2 = buffer[count - 2];
                            byte crc = buffer[count - 1];
                            byte[] crc3 = Crcchecking(buffer, 0, (uint)(count - 2));
                            // Requires a valid CRC and function code 0x06. The address and value
                            // echoed back are not compared.
                            if (crc2 == crc3[0] && crc == crc3[1])
                            {
                                byte functionCode = buffer[1];//功能码
                                if (functionCode == 0x06)
                                {
                                    issuccess = true;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
            return issuccess;
        }
        /// <summary>
        /// 写2字节16位无符号整型
        /// </summary>
        /// <param name="_addr">地址</param>
        /// <param name="_stand">站号</param>
        /// <param name="_data">数据</param>
        /// <returns></returns>
        public bool Wuint16(int _addr, byte _stand, UInt16 _data)
        {
            var issuccess = false;
            try
            {
                if (portExists)
                {
                    var buffer = new byte[1000];
                    byte addr_l = 0;
                    byte addr_h = 1;
                    byte[] Instruction = new byte[20];
                    byte[] addressBytes = BitConverter.GetBytes(_addr);
                    if (_addr > 255)
                    {
                        addr_h = addressBytes[addressBytes.Length - 3];
                        addr_l = addressBytes[addressBytes.Length - 4];
                    }
                    if (!(_addr > 255))
                    {
                        addr_h = 0;
                        addr_l = addressBytes[0];
                    }
                    // Same frame as Wint16 with an unsigned value, so 65535 is sent as FF FF. The
                    // wait before polling is 10 ms here.
                    var byteWord = BitConverter.GetBytes(_data);

                    Instruction[0] = _stand;//站号
                    Instruction[1] = 0x06;//功能码
                    Instruction[2] = addr_h;//地址高位
                    Instruction[3] = addr_l;//地址低位
                    Instruction[4] = byteWord[1];//值高位
                    Instruction[5] = byteWord[0];//值低位
                    Instruction[6] = Crcchecking(Instruction, 0, 6)[0];//校验CRC16
                    Instruction[7] = Crcchecking(Instruction, 0, 6)[1];//校验CRC16
                    Serialport.Write(Instruction, 0, 8);
                    Thread.Sleep(10);//时间优化
                    WaitReply(8);//等待应答

                    int count = Serialport.BytesToRead;

                    Serialport.Read(buffer, 0, count);
                    if (count > 5)
                    {
                        byte crc2 = buffer[count - 2];
                        byte crc = buffer[count - 1];
                        byte[] crc3 = Crcchecking(buffer, 0, (uint)(count - 2));
                        if (crc2 == crc3[0] && crc == crc3[1])
                        {
                            byte functionCode = buffer[1];//功能码
                            if (functionCode == 0x06)
                            {
                                issuccess = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
            return issuccess;
        }
        /// <summary>
        /// 写4字节32位有符号整型
        /// </summary>
        /// <param name="_addr">地址</param>
        /// <param name="_stand">站号</param>
        /// <param name="_data">数据</param>
        /// <returns></returns>
        public bool Wint32(int _addr, byte _stand, Int32 _data)
        {
           var issuccess = false;
           try
            {
                if (portExists)
                {
                    // Adds a 30 ms gap before this request is built and sent.
                    Thread.Sleep(30);
                    var buffer = new byte[1000];
                    byte addr_l = 0;
                    byte addr_h = 1;
                    byte[] Instruction = new byte[20];
                    byte[] addressBytes = BitConverter.GetBytes(_addr);
                    if (_addr > 255)
                    {
                        addr_h = addressBytes[addressBytes.Length - 3];
                        addr_l = addressBytes[addressBytes.Length - 4];
                    }
                    if (!(_addr > 255))
                    {
                        addr_h = 0;
                        addr_l = addressBytes[0];
                    }
                    var byteWord = BitConverter.GetBytes(_data);

                    Instruction[0] = _stand;//站号
                    // Function 0x10 writes multiple registers: start address, register count 2,
                    // byte count 4, then four data bytes. That is 13 bytes in all, with the CRC
                    // over the first 11.
                    Instruction[1] = 0x10;//功能码
                    Instruction[2] = addr_h;//地址高位
                    Instruction[3] = addr_l;//地址低位
                    Instruction[4] = 00;//写地址高位
                    Instruction[5] = 02;//写地址低位
                    Instruction[6] = 4;//字节数
                    // Data goes low word first, each word high byte first, matching the order
                    // Rint32 reads. 131073 (0x00020001) is sent as 00 01 00 02.
                    Instruction[7] = byteWord[1];//值低位
                    Instruction[8] = byteWord[0];//值高位
                    Instruction[9] = byteWord[3];//值低位
                    Instruction[10] = byteWord[2];//值高位
                    Instruction[11] = Crcchecking(Instruction, 0, 11)[0];//校验CRC16
                    Instruction[12] = Crcchecking(Instruction, 0, 11)[1];//校验CRC16
                    Serialport.Write(Instruction, 0, 13);
                    Thread.Sleep(10);//时间优化
                    // The normal 0x10 reply is 8 bytes: station, function code, start address,
                    // register count and CRC.
                    WaitReply(8);//等待应答

                    int count = Serialport.BytesToRead;
                    Serialport.Read(buffer, 0, count);
                    if (count > 5)
                    {
                        byte crc2 = buffer[count - 2];
                        byte crc = buffer[count - 1];
                        byte[] crc3 = Crcchecking(buffer, 0, (uint)(count - 2));
                        if (crc2 == crc3[0] && crc == crc3[1])
                        {
                            byte functionCode = buffer[1];//功能码
                            // Success needs a valid CRC and function code 0x10; a five-byte
                            // exception reply already fails the length test.
                            if (functionCode == 0x10)
                            {
                                issuccess = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
            return issuccess;
        }
        /// <summary>
        /// 写4字节32位无符号整型
        /// </summary>
        /// <param name="_addr">地址</param>
        /// <param name="_stand">站号</param>
        /// <param name="_data">数据</param>
        /// <returns></returns>
        public bool Wuint32(int _addr, byte _stand, UInt32 _data)
        {
            var issuccess = false;
            try
            {
                if (portExists)
                {
                    var buffer = new byte[1000];
                    byte addr_l = 0;
                    byte addr_h = 1;
                    byte[] Instruction = new byte[20];
                    byte[] addressBytes = BitConverter.GetBytes(_addr);
                    if (_addr > 255)
                    {
                        addr_h = addressBytes[addressBytes.Length - 3];
                        addr_l = addressBytes[addressBytes.Length - 4];
                    }
                    if (!(_addr > 255))
                    {
                        addr_h = 0;
                        addr_l = addressBytes[0];
                    }
                    // Same frame and word order as Wint32, for an unsigned value: 0xFFFFFFFF is
                    // sent as FF FF FF FF.
                    var byteWord = BitConverter.GetBytes(_data);

                    Instruction[0] = _stand;//站号
                    Instruction[1] = 0x10;//功能码
                    Instruction[2] = addr_h;//地址高位
                    Instruction[3] = addr_l;//地址低位
                    Instruction[4] = 00;//写地址高位
                    Instruction[5] = 02;//写地址低位
                    Instruction[6] = 4;//字节数
                    Instruction[7] = byteWord[1];//值低位
                    Instruction[8] = byteWord[0];//值高位
                    Instruction[9] = byteWord[3];//值低位
                    Instruction[10] = byteWord[2];//值高位
                    Instruction[11] = Crcchecking(Instruction, 0, 11)[0];//校验CRC16
                    Instruction[12] = Crcchecking(Instruction, 0, 11)[1];//校验CRC16
                    Serialport.Write(Instruction, 0, 13);
                    Thread.Sleep(10);//时间优化
                    WaitReply(8);//等待应答

                    int count = Serialport.BytesToRead;
                    Serialport.Read(buffer, 0, count);
                    if (count > 5)
                    {
                        byte crc2 = buffer[count - 2];
                        byte crc = buffer[count - 1];
                        byte[] crc3 = Crcchecking(buffer, 0, (uint)(count - 2));
                        if (crc2 == crc3[0] && crc == crc3[1])
                        {
                            byte functionCode = buffer[1];//功能码
                            if (functionCode == 0x10)
                            {
                                issuccess = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
            return issuccess;
        }

        /// <summary>
        /// 写float
        /// </summary>
        /// <param name="_addr">地址</param>
        /// <param name="_stand">站号</param>
        /// <param name="_data">数据</param>
        /// <returns></returns>
        public bool Wfloat(int _addr, byte _stand, float _data)
        {
            var issuccess = false;
            try
            {
                if (portExists)
                {
                    var buffer = new byte[1000];
                    byte addr_l = 0;
                    byte addr_h = 1;
                    byte[] Instruction = new byte[20];
                    byte[] addressBytes = BitConverter.GetBytes(_addr);
                    if (_addr > 255)
                    {
                        addr_h = addressBytes[addressBytes.Length - 3];
                        addr_l = addressBytes[addressBytes.Length - 4];
                    }
                    if (!(_addr > 255))
                    {
                        addr_h = 0;
                        addr_l = addressBytes[0];
                    }
                    // The float's IEEE 754 bytes use the same word order, so 1.0f (0x3F800000)
                    // goes out as 00 00 3F 80, and Rfloat reads that back as 1.0.
                    var byteWord = BitConverter.GetBytes(_data);

                    Instruction[0] = _stand;//站号
                    Instruction[1] = 0x10;//功能码
                    Instruction[2] = addr_h;//地址高位
                    Instruction[3] = addr_l;//地址低位
                    Instruction[4] = 00;//写地址高位
                    Instruction[5] = 02;//写地址低位
                    Instruction[6] = 4;//字节数
                    Instruction[7] = byteWord[1];//值低位
                    Instruction[8] = byteWord[0];//值高位
                    Instruction[9] = byteWord[3];//值低位
                    Instruction[10] = byteWord[2];//值高位
                    Instruction[11] = Crcchecking(Instruction, 0, 11)[0];//校验CRC16
                    Instruction[12] = Crcchecking(Instruction, 0, 11)[1];//校验CRC16
                    Serialport.Write(Instruction, 0, 13);
                    Thread.Sleep(30);//时间优化
                    // Waits for the 8-byte 0x10 reply after a 30 ms pause.
                    WaitReply(8);//等待应答
                    int count = Serialport.BytesToRead;
                    Serialport.Read(buffer, 0, count);
                    if (count > 5)
                    {
                        byte crc2 = buffer[count - 2];
                        byte crc = buffer[count - 1];
                        byte[] crc3 = Crcchecking(buffer, 0, (uint)(count - 2));
                        if (crc2 == crc3[0] && crc == crc3[1])
                        {
                            byte functionCode = buffer[1];//功能码
                            if (functionCode == 0x10)
                            {
                                issuccess = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                OutInfoEvent(e.ToString());
            }
            return issuccess;
        }

    }
}
