/*
 * Writes plain-text CSV files line by line: CreateCSV starts a file with a header line, and
 * WriteCSV appends one line per call. Each string is written exactly as given, with no quoting or
 * splitting into fields. The static field on CSVOperater holds one shared CsvOperater instance.
 */
using System.IO;
using System.Text;

namespace DrariRia
{
    public class CSVOperater
    {

        public static CsvOperater Csvoperater = new CsvOperater();


    }

    public class CsvOperater
    {
        /// <summary>
        /// 创建能写入数据的csv文件
        /// </summary>
        /// <param name="fileName">文件名，可以加文件目录</param>
        /// <param name="DataHeard">第一行数据</param>
        public void CreateCSV(string fileName, string DataHeard)
        {
            if (fileName.Length > 0)
            {
                // FileMode.Create overwrites any existing file at this path, and an empty fileName
                // skips writing altogether.
                using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.WriteLine(DataHeard);
                    sw.Close();
                    fs.Close();
                }
            }
        }
        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="fileName">csv的文件名，包括文件目录</param>
        /// <param name="DataStr">写入数据</param>
        public void WriteCSV(string fileName, string DataStr)
        {
            // AppendText creates the file if it does not exist, so WriteCSV also works without a
            // prior CreateCSV.
            using (StreamWriter sw = File.AppendText(fileName))
            {
                sw.WriteLine(DataStr);
                sw.Close();
            }
        }
    }
}
