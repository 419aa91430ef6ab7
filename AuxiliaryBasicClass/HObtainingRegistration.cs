/*
 * Builds a machine code from the first CPU ProcessorId, the first non-Microsoft network adapter
 * MAC address and the first physical media serial number, each read through WMI. SNRegistration
 * joins the three, moves even-position characters ahead of odd ones, then reverses and shifts the
 * text, and stores the result in Serialnumber. ObtainingRegistration undoes the shift on that
 * stored value, reverses it again, shifts three more times and masks three bracket characters.
 * DeCode applies the same steps to any string. The public RegistrationCode field is scratch space
 * for both paths, so each call overwrites it.
 */
using System;
using System.Management;

namespace DrariRia
{
    public class HObtainingRegistration
    {
        //获取机器码
        public string ObtainingRegistrate()
        {
            return ObtainingRegistration();
        }

        //加密
        public string EnCode(string str)
        {
            return DEnCode(str);
        }
        //解密
        public string DeCode(string str)
        {
            return DDeCode(str);
        }
        /// <summary>
        /// Even-index characters come first, then odd-index ones: "abcdef" becomes "acebdf".
        /// GetSourceSerialNumber then reverses that text and adds 16 to each character.
        /// </summary>
        private string DEnCode(string str)
        {
            string input1 = "";
            string input2 = "";

            for (int i = 0; i < str.Length; i++)
            {
                if (i % 2 == 0)
                    input1 += str[i];
                else
                    input2 += str[i];
            }

            string input = input1 + input2;
            ///取源串号
            return GetSourceSerialNumber(input);
        }
        private string DDeCode(string str)
        {
            // Two Decode passes first map &, $ and ! back to ], [ and ^. They then subtract 16 in
            // total from each character, which undoes the two Encode passes in
            // GetSourceSerialNumber.
            str = Decode(str);
            string input = Decode(str);
            // RegistrationCode is cleared and refilled with the reversed text, so calling DeCode
            // replaces whatever ObtainingRegistrate left there.
            RegistrationCode = "";
            for (int i = input.Length - 1; i >= 0; i--)
            {
                RegistrationCode += input[i];
            }
            // Three Encode passes add 24 to each character. The masking below turns ], [ and ^
            // into &, $ and !, and the returned codestr carries that substitution, which Decode
            // reverses.
            string code = Encode(RegistrationCode);
            code = Encode(code);
            code = Encode(code);
            string codestr = "";
            codestr = code.Replace("]", "&");
            codestr = codestr.Replace("[", "$");
            codestr = codestr.Replace("^", "!");
            code = codestr.Replace("&", "]");
            code = code.Replace("$", "[");
            code = code.Replace("!", "^");
            code = Decode(code);
            code = Decode(code);
            code = Decode(code);
            return codestr;
        }

        /// <summary>
        /// 取得设备硬盘的CPU序列号 
        /// </summary>
        /// <returns></returns>
        private string GetCPUSerialNumber()
        {
            //CPU序列号 
            try
            {
                // Only the first Win32_Processor row is used because of the break below; an empty
                // result set yields an empty string.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_Processor");
                string cpuStr = "";
                foreach (ManagementObject mo in searcher.Get())
                {
                    cpuStr = mo["ProcessorId"].ToString().Trim();
                    break;
                }
                return cpuStr;

            }
            catch
            {
                // Any WMI failure, including a missing property whose ToString call throws,
                // becomes an empty string, so the machine code is still built from the other two
                // parts.
                return "";
            }
        }
        /// <summary>
        /// 取源串号
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string GetSourceSerialNumber(string str)
        {
            string input3 = "";

            // Reverses the input, then adds 16 to every character through two Encode passes. For
            // example, "AB" becomes "BA" and then "RQ".
            for (int i = str.Length - 1; i >= 0; i--)
                input3 += str[i];

            string input4 = Encode(input3);
            return Encode(input4);
        }
        /// <summary>
        /// 取得设备硬盘的ID
        /// </summary>
        /// <returns></returns>
        private string GetHardDiskSerialNumber()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                string hardWDStr = "";
                foreach (ManagementObject mo in searcher.Get())
                {
                    hardWDStr = mo["SerialNumber"].ToString().Trim();
                    break;
                }
                return hardWDStr;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// 获取网卡硬件地址 
        /// </summary>
        /// <returns></returns>
        private string GetNetCardMACAddress()
        {
            //获取网卡硬件地址 
            try
            {
                // Only adapters that report a MAC address and whose Manufacturer is not Microsoft
                // qualify. The first one returned by WMI is used.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter WHERE ((MACAddress Is Not NULL) AND (Manufacturer <> 'Microsoft'))");
                string mac = "";
                foreach (ManagementObject mo in searcher.Get())
                {
                    mac = mo["MACAddress"].ToString().Trim();
                    break;
                }
                return mac;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Serialnumber holds the last SNRegistration result. RegistrationCode is rebuilt from
        /// scratch by both ObtainingRegistration and DDeCode.
        /// </summary>
        public string RegistrationCode = "";
        public string Serialnumber = "";
        
        private string ObtainingRegistration()
        {
            SNRegistration();
            
            // Two Decode passes subtract 16 from each character, which recovers the reversed,
            // interleaved hardware text. The loop below reverses it back into interleaved order.
            string input = Decode(Serialnumber);
            string input2 = Decode(input);
            RegistrationCode = "";
            for (int i = input2.Length - 1; i >= 0; i--)
            {
                RegistrationCode += input2[i];
            }
            // Three Encode passes add 24 per character, so '0' (48) becomes 'H' (72). The
            // replacements then swap ], [ and ^ for &, $ and !, which Decode maps back.
            string code = Encode(RegistrationCode);
            code = Encode(code);
            code = Encode(code);
            code = code.Replace("]", "&");
            code = code.Replace("[", "$");
            code = code.Replace("^", "!");
            return code;
        }

        /// <summary>
        /// The hardware values are joined in the order CPU, MAC, disk, and that order fixes the
        /// machine code. Changing the order changes every code produced.
        /// </summary>
        private string SNRegistration()
        {
            //第一条加密算法 
            //取得CPU序列号 

            string cpu = GetCPUSerialNumber();
            //获取网卡硬件地址 

            cpu += GetNetCardMACAddress();
            //获取硬盘ID 

            cpu += GetHardDiskSerialNumber();

            string input1 = "";
            string input2 = "";

            for (int i = 0; i < cpu.Length; i++)
            {
                if (i % 2 == 0)
                    input1 += cpu[i];
                else
                    input2 += cpu[i];
            }

            string input = input1 + input2;
            Serialnumber = GetSourceSerialNumber(input);
            return Serialnumber;
        }

        /// <summary>
        /// Adds 8 (written as 10 - 2) to each UTF-16 code unit, so 'A' becomes 'I'. The unchecked
        /// char cast wraps any result above 0xFFFF.
        /// </summary>
        private string Encode(string str)
        {
            string tempchr = "";
            for (int i = 0; i < str.Length; i++)
            {
                tempchr += (char)(str[i] + 10 - 2);
            }
            return tempchr;
        }

        /// <summary>
        /// Inverse of Encode. It first restores ], [ and ^ from the &amp;, $ and ! masking, then
        /// subtracts 8 from each character.
        /// </summary>
        private string Decode(string str)
        {
            string tempchr = "";
            str = str.Replace("&", "]");
            str = str.Replace("$", "[");
            str = str.Replace("!", "^");
            for (int i = 0; i < str.Length; i++)
            {
                tempchr += (char)(str[i] - 10 + 2);
            }
            return tempchr;
        }
    }
}
