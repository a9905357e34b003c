// Stand-in for the Command Line Parser Library 1.x (namespace CommandLine), which NuGet does not
// serve: only the members that wav2mp3 calls, written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CommandLine
{
    public interface ICommandLineParser
    {
        bool ParseArguments(string[] args, object options);
    }

    public class CommandLineParserSettings
    {
        public CommandLineParserSettings(TextWriter helpWriter)
        {
            HelpWriter = helpWriter;
        }

        public TextWriter HelpWriter { get; private set; }
    }

    /// <summary>
    /// Fills the [Option] fields and the [ValueList] field of the options object. Returns false on an
    /// unknown option, an option missing its value, or more positional arguments than allowed; on the
    /// [HelpOption] it writes what that method returns to the help writer and returns true.
    /// </summary>
    public class CommandLineParser : ICommandLineParser
    {
        private readonly CommandLineParserSettings _settings;

        public CommandLineParser(CommandLineParserSettings settings)
        {
            _settings = settings;
        }

        public bool ParseArguments(string[] args, object options)
        {
            IList<string> items = new List<string>();
            int maximumElements = -1;

            foreach (FieldInfo field in options.GetType().GetFields())
            {
                ValueListAttribute valueList = field.GetCustomAttribute<ValueListAttribute>();
                if (valueList != null)
                {
                    items = (IList<string>)Activator.CreateInstance(valueList.ConcreteType);
                    maximumElements = valueList.MaximumElements;
                    field.SetValue(options, items);
                }
            }

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.Length < 2 || arg[0] != '-')
                {
                    items.Add(arg);
                    continue;
                }

                MemberInfo member = Array.Find(options.GetType().GetMembers(), m =>
                {
                    OptionAttribute option = m.GetCustomAttribute<OptionAttribute>();
                    return option != null && (arg == "-" + option.ShortName || arg == "--" + option.LongName);
                });

                if (member == null)
                    return false;

                if (member is MethodInfo help)
                {
                    _settings.HelpWriter.Write(help.Invoke(options, null));
                    return true;
                }

                FieldInfo target = (FieldInfo)member;
                if (target.FieldType == typeof(bool))
                    target.SetValue(options, true);
                else if (i + 1 < args.Length)
                    target.SetValue(options, args[++i]);
                else
                    return false;
            }

            return maximumElements < 0 || items.Count <= maximumElements;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public string ShortName { get; private set; }
        public string LongName { get; private set; }
        public string HelpText { get; set; }
    }

    /// <summary>
    /// Marks the method that returns the help text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class HelpOptionAttribute : OptionAttribute
    {
        public HelpOptionAttribute(string shortName, string longName) : base(shortName, longName)
        {
        }
    }

    /// <summary>
    /// Marks the list field that receives the positional arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ValueListAttribute : Attribute
    {
        public ValueListAttribute(Type concreteType)
        {
            ConcreteType = concreteType;
            MaximumElements = -1;
        }

        public Type ConcreteType { get; private set; }
        public int MaximumElements { get; set; }
    }
}
