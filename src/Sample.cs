namespace WaterRocketGroundStation
{
    /// <summary>One telemetry sample; custom profile fields write into these slots.</summary>
    internal sealed class Sample
    {
        internal readonly double[] Angle = new double[3], Rate = new double[3], Acceleration = new double[3], Torque = new double[3];
        internal readonly double[] Position = new double[3], Velocity = new double[3], Pwm = new double[4], Mag = new double[3], UserData = new double[12];
    }
}
