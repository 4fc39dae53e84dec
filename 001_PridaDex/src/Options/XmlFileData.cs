using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace PridaDex.Options
{
    /// <summary>
    /// Named values kept as tags of a small XML file. Tags it does not touch are kept as they are
    /// when the file is saved.
    /// </summary>
    public class XmlFileData
    {
        private readonly string _fileName;
        private string _text;

        public XmlFileData(string fileName)
        {
            _fileName = fileName;
            try
            {
                _text = File.Exists(fileName) ? File.ReadAllText(fileName) : "";
            }
            catch
            {
                _text = "";
            }
            if (!Regex.IsMatch(_text, "</\\w+>\\s*$"))
            {
                _text = "<?xml version=\"1.0\"?>\r\n<Data>\r\n</Data>\r\n";
            }
        }

        /// <summary>
        /// A missing value reads as an empty string.
        /// </summary>
        public string this[string name]
        {
            get
            {
                Match m = Regex.Match(_text, "<" + name + ">([\\S\\s]*?)</" + name + ">");
                return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : "";
            }
            set
            {
                string tag = "<" + name + ">" + HttpUtility.HtmlEncode(value ?? "") + "</" + name + ">";
                Regex re = new Regex("<" + name + ">[\\S\\s]*?</" + name + ">");
                if (re.IsMatch(_text))
                {
                    _text = re.Replace(_text, tag.Replace("$", "$$"), 1);
                }
                else
                {
                    // A new value goes in before the closing tag of the root element.
                    int end = _text.LastIndexOf("</");
                    _text = _text.Insert(end, "  " + tag + "\r\n");
                }
            }
        }

        public void Save()
        {
            File.WriteAllText(_fileName, _text);
        }
    }
}
