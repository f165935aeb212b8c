// Stand-in for the vvvv host's part in running a node: it creates the node, gives it its pins and
// a logger, and evaluates it frame by frame. The example and the tests both run the node through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reflection;

using VVVV.Core.Logging;
using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;

namespace VVVV.Hosting
{
    /// <summary>
    /// Runs one node of type T as the host would.
    /// </summary>
    public class Host<T> : ILogger, IDisposable where T : IPluginEvaluate, new()
    {
        public readonly T Node = new T();
        private readonly Dictionary<string, IList> inputs = new Dictionary<string, IList>();
        private readonly Dictionary<string, string> lastFrame = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, IList>> outputs = new List<KeyValuePair<string, IList>>();

        /// <summary>
        /// Gives every pin a spread (an input one slice holding its default), hands the node this
        /// host as its logger and tells it that its imports are satisfied.
        /// </summary>
        public Host()
        {
            foreach (FieldInfo field in typeof(T).GetFields())
            {
                if (field.GetCustomAttribute<ImportAttribute>() != null) field.SetValue(Node, this);
                InputAttribute input = field.GetCustomAttribute<InputAttribute>();
                OutputAttribute output = field.GetCustomAttribute<OutputAttribute>();
                if (input == null && output == null) continue;
                Type type = field.FieldType.GetGenericArguments()[0];
                IList spread = (IList)Activator.CreateInstance(typeof(Spread<>).MakeGenericType(type));
                field.SetValue(Node, spread);
                if (output != null)
                {
                    outputs.Add(new KeyValuePair<string, IList>(output.Name, spread));
                    continue;
                }
                if (type.IsEnum && input.DefaultEnumEntry != null) spread.Add(Enum.Parse(type, input.DefaultEnumEntry));
                else spread.Add(type.IsValueType ? Activator.CreateInstance(type) : null);
                inputs.Add(input.Name, spread);
                lastFrame[input.Name] = join(spread);
            }
            IPartImportsSatisfiedNotification node = Node as IPartImportsSatisfiedNotification;
            if (node != null) node.OnImportsSatisfied();
        }

        /// <summary>
        /// One frame: sets the inputs the frame assigns ("Pin Name=value[,value...]", separated by
        /// ";"; bools as 1/0, enums by name), marks those whose values changed since the last frame
        /// and evaluates the node with SpreadMax the largest input slice count.
        /// </summary>
        public void Evaluate(string frame)
        {
            foreach (string assignment in frame.Split(';').Where(a => a.Trim().Length > 0))
            {
                string[] pin = assignment.Split('=');
                IList spread = inputs[pin[0].Trim()];
                Type type = spread.GetType().GetGenericArguments()[0];
                spread.Clear();
                foreach (string value in pin[1].Split(',').Select(v => v.Trim()))
                {
                    if (type == typeof(bool)) spread.Add(value == "1");
                    else if (type.IsEnum) spread.Add(Enum.Parse(type, value));
                    else spread.Add(Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
                }
            }
            foreach (KeyValuePair<string, IList> input in inputs)
            {
                string values = join(input.Value);
                input.Value.GetType().GetProperty("IsChanged").SetValue(input.Value, values != lastFrame[input.Key]);
                lastFrame[input.Key] = values;
            }
            Node.Evaluate(inputs.Values.Max(s => s.Count));
        }

        /// <summary>
        /// Every output pin, one a line: "Name: slice, slice, ...".
        /// </summary>
        public IEnumerable<string> Outputs
        {
            get { return outputs.Select(o => o.Key + ": " + join(o.Value)); }
        }

        public void Log(LogType logType, string message)
        {
            Console.WriteLine(logType + ": " + message);
        }

        public void Dispose()
        {
            IDisposable node = Node as IDisposable;
            if (node != null) node.Dispose();
        }

        private static string join(IList spread)
        {
            // By index: the node's bands add and remove slices from another thread meanwhile,
            // so a read that loses a slice on the way starts again.
            while (true)
            {
                try
                {
                    string[] slices = new string[spread.Count];
                    for (int i = 0; i < slices.Length; i++) slices[i] = Convert.ToString(spread[i], CultureInfo.InvariantCulture);
                    return string.Join(", ", slices);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
            }
        }
    }
}
