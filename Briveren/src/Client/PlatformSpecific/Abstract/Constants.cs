/*
 * Defines a single public byte constant, UnknownByteValue, set to 0xff.
 */
namespace Briveren.Client.PlatformSpecific.Abstract
{
	public class Constants
	{
		public const byte UnknownByteValue = 0xff;
	}
}
