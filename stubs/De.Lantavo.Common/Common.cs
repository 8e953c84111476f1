/*
 * Stand-in for the maker's library De.Lantavo.Common, which no registry serves. It holds only the
 * members that the program calls, written from those callers: tracing, XML settings files, the
 * unit systems, the dispatcher helper and the model enums that the converters read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace De.Lantavo.Common
{
    public static class LantavoTracer
    {
        public static void TraceInfo(string message)
        {
            Trace.WriteLine(message, "Info");
        }

        public static void TraceException(Exception exception)
        {
            Trace.WriteLine(exception.ToString(), "Exception");
        }
    }

    public static class LantavoXmlManager
    {
        public static void SerializeInto<T>(string path, T value)
        {
            var folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(T)).Serialize(stream, value);
        }

        public static T DeserializeFrom<T>(string path)
        {
            using (var stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }

    public enum LantavoUnitSystem
    {
        Metric,
        Imperial
    }

    public static class LantavoDispatcherHelper
    {
        /// <summary>
        /// Runs the action on the dispatcher of the thread that first used this helper (the UI
        /// thread in the program), at normal priority, without waiting for it.
        /// </summary>
        public static DispatcherOperation RunNormalPriorityAsync(Action action)
        {
            return Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        public static Dispatcher Dispatcher { get; set; } = Dispatcher.CurrentDispatcher;
    }
}

namespace De.Lantavo.Common.Database
{
    /// <summary>Marks the namespace that the configuration view model imports.</summary>
    internal static class NamespaceMarker { }
}

namespace De.Lantavo.Common.Database.Filters
{
    /// <summary>Marks the namespace that the printer manager imports.</summary>
    internal static class NamespaceMarker { }
}

namespace De.Lantavo.Common.Localization
{
    /// <summary>A length unit: values are converted from millimetres, the standard unit.</summary>
    public class LantavoLengthUnit
    {
        private readonly double _millimetersPerUnit;
        private readonly int _decimals;

        public LantavoLengthUnit(double millimetersPerUnit, int decimals)
        {
            _millimetersPerUnit = millimetersPerUnit;
            _decimals = decimals;
        }

        public double FromStandardRounded(double millimeters)
        {
            return Math.Round(millimeters / _millimetersPerUnit, _decimals);
        }
    }

    public class LantavoMeasurementSystem
    {
        public LantavoMeasurementSystem(bool isImperial, LantavoLengthUnit length)
        {
            IsImperial = isImperial;
            Length = length;
        }

        public bool IsImperial { get; private set; }
        public LantavoLengthUnit Length { get; private set; }
    }

    public static class LantavoConversion
    {
        public static readonly List<LantavoMeasurementSystem> AvailableSystems = new List<LantavoMeasurementSystem>
        {
            new LantavoMeasurementSystem(false, new LantavoLengthUnit(1.0, 0)),
            new LantavoMeasurementSystem(true, new LantavoLengthUnit(25.4, 1))
        };

        public static LantavoMeasurementSystem CurrentSystem { get; set; } = AvailableSystems[0];
    }

    public static class LantavoConversionTools
    {
        public const string SizeStringSeparatorString = " x ";
    }

    public static class LantavoLocalization
    {
        public static string Format(string format, params object[] args)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, format, args);
        }
    }
}

namespace De.Lantavo.Common.Model
{
    public enum LantavoFeederType { Roll, Cutsheet, SingleSheet }

    public enum LantavoColorantColor { Black, Cyan, Magenta, Yellow }

    public enum LantavoTonerState { ok, low, empty, overbooking }

    public class LantavoMillimeterSize
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double Area { get { return Width * Height; } }
    }
}
