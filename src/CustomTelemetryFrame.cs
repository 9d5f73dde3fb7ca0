using System;
using System.Collections.Generic;
namespace WaterRocketGroundStation
{
    /// <summary>One frame kind of an imported telemetry profile, matched by its ID byte.</summary>
    public sealed class CustomTelemetryFrame
    {
        public int Id { get; set; }
        public int PayloadLength { get; set; }
        public List<CustomTelemetryField> Fields { get; set; }
    }
    /// <summary>Maps bytes of a frame's payload to one sample value: value = raw × Scale + Bias.</summary>
    public sealed class CustomTelemetryField
    {
        public string DisplayName { get; set; }
        public string Unit { get; set; }
        public string Target { get; set; }
        public string Type { get; set; }
        public string Endian { get; set; }
        public int Offset { get; set; }
        public double Scale { get; set; }
        public double Bias { get; set; }
        public bool Visible { get; set; }
        /// <summary>Set by Parse, never read from JSON.</summary>
        internal int Width, Mask; internal Action<Sample, double> Assign;
        // A key left out of the JSON keeps these defaults.
        public CustomTelemetryField() { Endian = "big"; Scale = 1; Visible = true; }
    }
}
