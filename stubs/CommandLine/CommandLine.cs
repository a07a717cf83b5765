// Stand-in for the maker's modified 1.x-style CommandLine parser library (not served by any registry):
// only the members that dccutil calls. "-short value" and "--long value" set an option's property;
// an IsHwSetting option given without a value is a query; --help, -h and /? write the usage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using CommandLine.Text;

namespace CommandLine
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public string ShortName { get; }
        public string LongName { get; }
        public bool IsHwSetting { get; set; }
        public bool Required { get; set; }
        public string HelpText { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class HelpOptionAttribute : Attribute
    {
    }

    public abstract class CommandLineOptionsBase
    {
        internal List<string> ShortNameQueryList { get; } = new List<string>();
        internal List<string> ParsingErrors { get; } = new List<string>();

        // the short names of the settings that were given without a value
        public List<string> GetShortNameQueryList()
        {
            return ShortNameQueryList;
        }
    }

    public class CommandLineParserSettings
    {
        public CommandLineParserSettings(TextWriter helpWriter)
        {
            HelpWriter = helpWriter;
        }

        public TextWriter HelpWriter { get; }
    }

    public class CommandLineParser
    {
        private readonly CommandLineParserSettings _settings;

        public CommandLineParser(CommandLineParserSettings settings)
        {
            _settings = settings;
        }

        public bool ParseArguments(string[] args, CommandLineOptionsBase options)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == "--help" || arg == "-h" || arg == "/?")
                {
                    writeUsage(options);
                    return false;
                }

                PropertyInfo property = findOption(options, arg);
                if (property == null)
                {
                    options.ParsingErrors.Add("Unknown option: " + arg);
                    continue;
                }

                OptionAttribute option = property.GetCustomAttribute<OptionAttribute>();
                Type valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (valueType == typeof(bool))
                {
                    property.SetValue(options, true);
                }
                else if (i + 1 == args.Length || isOptionName(args[i + 1]))
                {
                    if (option.IsHwSetting)
                    {
                        options.ShortNameQueryList.Add(option.ShortName);
                    }
                    else
                    {
                        options.ParsingErrors.Add("Missing value for option: " + arg);
                    }
                }
                else
                {
                    string value = args[++i];
                    try
                    {
                        property.SetValue(options, convertValue(value, valueType));
                    }
                    catch (Exception)
                    {
                        options.ParsingErrors.Add("Invalid value '" + value + "' for option: " + arg);
                    }
                }
            }

            if (options.ParsingErrors.Count > 0)
            {
                writeUsage(options);
                return false;
            }
            return true;
        }

        private static PropertyInfo findOption(object options, string arg)
        {
            return options.GetType().GetProperties().FirstOrDefault(property =>
            {
                OptionAttribute option = property.GetCustomAttribute<OptionAttribute>();
                return option != null && (arg == "--" + option.LongName || arg == "-" + option.ShortName);
            });
        }

        private static bool isOptionName(string arg)
        {
            return arg.StartsWith("-") || arg == "/?";
        }

        // enums by name in any case, numbers in the invariant culture, strings as given
        private static object convertValue(string value, Type valueType)
        {
            if (valueType.IsEnum)
            {
                return Enum.Parse(valueType, Enum.GetNames(valueType).First(name => String.Equals(name, value, StringComparison.OrdinalIgnoreCase)));
            }
            return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
        }

        private void writeUsage(object options)
        {
            MethodInfo helpMethod = options.GetType().GetMethods().First(method => method.GetCustomAttribute<HelpOptionAttribute>() != null);
            _settings.HelpWriter.WriteLine(helpMethod.Invoke(options, null));
        }
    }
}

namespace CommandLine.Text
{
    public class HelpText
    {
        private readonly StringBuilder _text = new StringBuilder();

        // the parsing errors (through onError), then every option with its names and help text
        public static HelpText AutoBuild(object options, Action<HelpText> onError)
        {
            HelpText helpText = new HelpText();
            onError(helpText);
            helpText._text.AppendLine("Options:");
            foreach (PropertyInfo property in options.GetType().GetProperties())
            {
                OptionAttribute option = property.GetCustomAttribute<OptionAttribute>();
                if (option != null)
                {
                    string names = "  -" + option.ShortName + ", --" + option.LongName;
                    helpText._text.AppendLine(names.PadRight(28) + option.HelpText);
                }
            }
            helpText._text.AppendLine("  -h, --help, /?            Display this help screen");
            return helpText;
        }

        public static void DefaultParsingErrorsHandler(CommandLineOptionsBase options, HelpText current)
        {
            if (options.ParsingErrors.Count > 0)
            {
                current._text.AppendLine("ERROR(S):");
                foreach (string error in options.ParsingErrors)
                {
                    current._text.AppendLine("  " + error);
                }
                current._text.AppendLine();
            }
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
