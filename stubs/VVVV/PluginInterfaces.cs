// Stand-in for the vvvv host's plug-in interfaces: only the members the Myo node uses.
using System;
using System.Collections.Generic;

namespace VVVV.PluginInterfaces.V1
{
    /// <summary>
    /// A node the host evaluates once a frame.
    /// </summary>
    public interface IPluginEvaluate
    {
        void Evaluate(int SpreadMax);
    }

    /// <summary>
    /// How the node is listed in the host.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginInfoAttribute : Attribute
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string Help { get; set; }
        public string Tags { get; set; }
        public string Bugs { get; set; }
        public string Credits { get; set; }
    }
}

namespace VVVV.PluginInterfaces.V2
{
    /// <summary>
    /// A pin's slices.
    /// </summary>
    public interface ISpread<T>
    {
        T this[int index] { get; set; }
        int SliceCount { get; set; }
    }

    /// <summary>
    /// A spread that tells whether its values changed since the last frame.
    /// </summary>
    public interface IDiffSpread<T> : ISpread<T>
    {
        bool IsChanged { get; }
    }

    /// <summary>
    /// The host's spread: slice i of a spread of n slices is slice i mod n.
    /// </summary>
    public class Spread<T> : List<T>, IDiffSpread<T>
    {
        public new T this[int index]
        {
            get { return base[mod(index)]; }
            set { base[mod(index)] = value; }
        }

        public int SliceCount
        {
            get { return Count; }
            set
            {
                if (value < Count) RemoveRange(value, Count - value);
                while (Count < value) Add(default(T));
            }
        }

        public bool IsChanged { get; set; }

        private int mod(int index)
        {
            return ((index % Count) + Count) % Count;
        }
    }

    /// <summary>
    /// Marks a field as an input pin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class InputAttribute : Attribute
    {
        public InputAttribute(string name) { Name = name; }
        public string Name { get; private set; }
        public bool IsSingle { get; set; }
        public bool IsBang { get; set; }
        public string DefaultEnumEntry { get; set; }
    }

    /// <summary>
    /// Marks a field as an output pin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class OutputAttribute : Attribute
    {
        public OutputAttribute(string name) { Name = name; }
        public string Name { get; private set; }
        public int Dimension { get; set; }
    }
}

namespace VVVV.Core.Logging
{
    public enum LogType
    {
        Message
    }

    /// <summary>
    /// The host's log.
    /// </summary>
    public interface ILogger
    {
        void Log(LogType logType, string message);
    }
}
