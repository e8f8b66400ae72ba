using System;
using System.Collections.Generic;
using System.Globalization;

namespace CaldaNor
{
    /// <summary>
    /// Parses a command line into registered switches ("-d") and parameters with a value ("-l 3").
    /// </summary>
    public class CmdLineParser
    {
        private readonly List<Option> options = new List<Option>();

        /// <summary>
        /// If true, an unknown switch or a parameter value of the wrong form throws a
        /// <see cref="CmdLineParserException"/>; if false, it is ignored and the option stays unmatched.
        /// </summary>
        public bool ThrowInvalidOptionsException { get; set; } = true;

        public Option AddBoolSwitch(string name, string description)
        {
            return Add(new Option(name, description, typeof(bool), false));
        }

        public Option AddIntParameter(string name, string description, bool isRequired)
        {
            return Add(new Option(name, description, typeof(int), isRequired));
        }

        public Option AddStringParameter(string name, string description, bool isRequired)
        {
            return Add(new Option(name, description, typeof(string), isRequired));
        }

        /// <summary>
        /// Matches the arguments against the registered options. A missing required parameter
        /// always throws.
        /// </summary>
        public void Parse(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                Option option = options.Find(o => o.Name == args[i]);

                if (option == null)
                {
                    Invalid("Unknown option: " + args[i]);
                    continue;
                }

                if (option.ValueType == typeof(bool))
                {
                    option.Match(true);
                    continue;
                }

                if (i + 1 >= args.Length)
                {
                    Invalid("Missing value for option " + option.Name);
                    continue;
                }

                string value = args[++i];

                if (option.ValueType == typeof(int))
                {
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                        option.Match(number);
                    else
                        Invalid("Invalid number for option " + option.Name + ": " + value);
                }
                else
                {
                    option.Match(value);
                }
            }

            Option missing = options.Find(o => o.IsRequired && !o.IsMatched);

            if (missing != null)
                throw new CmdLineParserException("Missing required option " + missing.Name);
        }

        private Option Add(Option option)
        {
            options.Add(option);
            return option;
        }

        private void Invalid(string message)
        {
            if (ThrowInvalidOptionsException)
                throw new CmdLineParserException(message);
        }

        /// <summary>
        /// One registered switch or parameter, and what the parsed command line gave it.
        /// </summary>
        public class Option
        {
            internal Option(string name, string description, Type valueType, bool isRequired)
            {
                Name = name;
                Description = description;
                ValueType = valueType;
                IsRequired = isRequired;
            }

            public string Name { get; }

            public string Description { get; }

            public Type ValueType { get; }

            public bool IsRequired { get; }

            public bool IsMatched { get; private set; }

            public object Value { get; private set; }

            internal void Match(object value)
            {
                IsMatched = true;
                Value = value;
            }
        }

        public class CmdLineParserException : Exception
        {
            public CmdLineParserException(string message) : base(message)
            {
            }
        }
    }
}
