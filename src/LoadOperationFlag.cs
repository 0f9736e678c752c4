using System.ComponentModel;

namespace Algo24C
{
	#region Flag support for loadback

	/// <summary>   Values that represent load operation flags, usually a bitmask. </summary>
	public enum LoadOperationFlag
	{
		/// <summary>   The default selection shows what the vast majority of driver users will expect to do with a device.
		///             The algorithm in the driver will decide what 'default function' is all depends on what option bits the user is using.
		///             Typically for non-secure devices the 'default function' is to read non-secure resources, and for secure devices the 'default function' is to read secure resources.   </summary>
		DefaultSelection          = 0xFF,

		/// <summary>Read all settings and write them to the EventLog.</summary>
		[Description("Read all settings and write them to the EventLog.")]
		ReadFromDevice             = 0x10,
		/// <summary>Read all settings and put them back inot the job.</summary>
		[Description("Read all settings and put them back inot the job.")]
		LoadFromMaster             = 0x20

	}

	#endregion Flag support for loadback
}
