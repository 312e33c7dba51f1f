using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galrolor.Quamevel.HometaxPDF.common
{
    /// <summary>
    /// [section] 과 key=value 줄로 된 ini 파일
    /// </summary>
    public class IniFile
    {
        private Dictionary<string, IniSection> sections = new Dictionary<string, IniSection>(StringComparer.OrdinalIgnoreCase);

        public IniSection this[string section]
        {
            get
            {
                if (!sections.ContainsKey(section))
                {
                    sections[section] = new IniSection();
                }
                return sections[section];
            }
        }

        /// <summary>
        /// append 가 false 이면 읽기 전에 가진 내용을 비운다. 파일이 없으면 FileNotFoundException.
        /// </summary>
        public void Load(string path, bool append)
        {
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            if (!append)
            {
                sections.Clear();
            }
            IniSection current = this[""];
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = this[line.Substring(1, line.Length - 2).Trim()];
                }
                else if (line.Contains("=") && !line.StartsWith(";"))
                {
                    int idx = line.IndexOf('=');
                    current[line.Substring(0, idx).Trim()] = line.Substring(idx + 1).Trim();
                }
            }
        }

        public void Save(string path, FileMode mode)
        {
            using (StreamWriter writer = new StreamWriter(new FileStream(path, mode, FileAccess.Write), Encoding.UTF8))
            {
                foreach (KeyValuePair<string, IniSection> section in sections)
                {
                    if (section.Key != "")
                    {
                        writer.WriteLine("[{0}]", section.Key);
                    }
                    foreach (KeyValuePair<string, IniValue> item in section.Value.Items)
                    {
                        writer.WriteLine("{0}={1}", item.Key, item.Value);
                    }
                }
            }
        }
    }

    public class IniSection
    {
        internal Dictionary<string, IniValue> Items = new Dictionary<string, IniValue>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 없는 key 는 빈 값으로 읽힌다.
        /// </summary>
        public IniValue this[string key]
        {
            get
            {
                IniValue value;
                return Items.TryGetValue(key, out value) ? value : new IniValue("");
            }
            set
            {
                Items[key] = value;
            }
        }
    }

    public struct IniValue
    {
        private string value;

        public IniValue(string value)
        {
            this.value = value;
        }

        public static implicit operator IniValue(string value)
        {
            return new IniValue(value);
        }

        public override string ToString()
        {
            return value ?? "";
        }
    }
}
