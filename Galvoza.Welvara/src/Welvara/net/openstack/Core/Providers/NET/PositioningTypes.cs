namespace Welvara.net.openstack.Core.Providers.NET {

	/// <summary>
	/// A position or a velocity of the three axes: x pan, y tilt, z zoom.
	/// </summary>
	public class Velocity : Xyz {
	}

	/// <summary>
	/// Limits of the positions; their fields are not read by this suite.
	/// </summary>
	public class AxisLimits {
	}

	/// <summary>
	/// Limits of the velocities; their fields are not read by this suite.
	/// </summary>
	public class VelocityLimits {
	}
}
