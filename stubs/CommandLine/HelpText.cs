// Stand-in for the help text part of the Command Line Parser Library 1.x (namespace
// CommandLine.Text), which NuGet does not serve: only the members that wav2mp3 calls.
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    public class HeadingInfo
    {
        private readonly string _programName;
        private readonly string _version;

        public HeadingInfo(string programName, string version)
        {
            _programName = programName;
            _version = version;
        }

        public override string ToString()
        {
            return _version == "" ? _programName : _programName + " " + _version;
        }
    }

    /// <summary>
    /// The heading, then the pre-options lines, then a line for each option with its help text.
    /// </summary>
    public class HelpText
    {
        private readonly StringBuilder _text = new StringBuilder();

        public HelpText(HeadingInfo heading)
        {
            _text.AppendLine(heading.ToString());
        }

        public bool AdditionalNewLineAfterOption { get; set; }

        public void AddPreOptionsLine(string line)
        {
            _text.AppendLine(line);
        }

        public void AddOptions(object options)
        {
            Type type = options.GetType();
            foreach (MemberInfo member in type.GetFields().Concat<MemberInfo>(type.GetMethods()))
            {
                OptionAttribute option = member.GetCustomAttribute<OptionAttribute>();
                if (option == null)
                    continue;

                _text.AppendLine(("  -" + option.ShortName + ", --" + option.LongName).PadRight(18) + option.HelpText);
                if (AdditionalNewLineAfterOption)
                    _text.AppendLine();
            }
        }

        public override string ToString()
        {
            return _text.ToString();
        }

        public static implicit operator string(HelpText help)
        {
            return help.ToString();
        }
    }
}
