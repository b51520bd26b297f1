// Stand-in for the third-party Genghis command-line parser, which NuGet does not serve. Written
// from beldatro.cs's use alone: only the attributes and members that it calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Genghis
{
    [AttributeUsage(AttributeTargets.Field)]
    public abstract class UsageAttribute : Attribute
    {
        protected UsageAttribute(string description) { Description = description; }
        public string Description { get; private set; }
        public string Name { get; set; }
        public string AlternateName1 { get; set; }
        public string AlternateName2 { get; set; }
        public bool MatchPosition { get; set; }
        public bool Optional { get; set; }

        internal IEnumerable<string> Names
        {
            get { return new[] { Name, AlternateName1, AlternateName2 }.Where(n => n != null); }
        }
    }

    /// <summary>A field that takes a value: "-name value", or by position when MatchPosition.</summary>
    public class ValueUsageAttribute : UsageAttribute
    {
        public ValueUsageAttribute(string description) : base(description) { }
    }

    /// <summary>A bool field set to true by "-name".</summary>
    public class FlagUsageAttribute : UsageAttribute
    {
        public FlagUsageAttribute(string description) : base(description) { }
    }

    /// <summary>Fills the public fields of the derived class from the arguments by their attributes.</summary>
    public class CommandLineParser
    {
        private List<KeyValuePair<FieldInfo, UsageAttribute>> Usages()
        {
            return GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .OrderBy(f => f.MetadataToken)
                .Select(f => new KeyValuePair<FieldInfo, UsageAttribute>(f, (UsageAttribute)f.GetCustomAttributes(typeof(UsageAttribute), true).FirstOrDefault()))
                .Where(p => p.Value != null).ToList();
        }

        /// <summary>Returns false, after printing the reason and the usage, when the arguments do not fit.</summary>
        public bool ParseAndContinue(string[] args)
        {
            string error = Parse(args);
            if (error == null)
                return true;
            Console.WriteLine(error);
            Console.WriteLine();
            Console.WriteLine(GetUsage());
            return false;
        }

        private string Parse(string[] args)
        {
            var usages = Usages();
            var matched = new HashSet<FieldInfo>();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.Length > 1 && arg[0] == '-')
                {
                    var usage = usages.FirstOrDefault(p => p.Value.Names.Contains(arg.Substring(1)));
                    if (usage.Key == null)
                        return "Error: Unknown option '" + arg + "'.";
                    if (usage.Value is FlagUsageAttribute)
                        usage.Key.SetValue(this, true);
                    else if (i + 1 < args.Length)
                        usage.Key.SetValue(this, args[++i]);
                    else
                        return "Error: Missing value for option '" + arg + "'.";
                    matched.Add(usage.Key);
                }
                else
                {
                    var usage = usages.FirstOrDefault(p => p.Value is ValueUsageAttribute && p.Value.MatchPosition && !matched.Contains(p.Key));
                    if (usage.Key == null)
                        return "Error: Unexpected argument '" + arg + "'.";
                    usage.Key.SetValue(this, arg);
                    matched.Add(usage.Key);
                }
            }
            var missing = usages.FirstOrDefault(p => p.Value is ValueUsageAttribute && !p.Value.Optional && !matched.Contains(p.Key));
            if (missing.Key != null)
                return "Error: Missing required value '" + missing.Value.Name + "'.";
            return null;
        }

        public string GetUsage()
        {
            var usages = Usages();
            var text = new StringBuilder("Usage: " + AppDomain.CurrentDomain.FriendlyName);
            foreach (var p in usages)
            {
                string item = p.Value is FlagUsageAttribute ? "-" + p.Value.Name : (p.Value.MatchPosition ? "" : "-" + p.Value.Name + " ") + "<" + p.Value.Name + ">";
                text.Append(p.Value.Optional ? " [" + item + "]" : " " + item);
            }
            text.AppendLine();
            foreach (var p in usages)
            {
                text.AppendLine();
                text.Append("  " + string.Join(", ", p.Value.Names.Select(n => "-" + n)) + (p.Value.Optional ? " (optional)" : " (required)"));
                text.AppendLine();
                text.Append("      " + p.Value.Description);
            }
            return text.ToString();
        }
    }
}
