/*
 * Holds the program's version as a three-part number array.
 */
using System;

namespace tangooboera_
{
	public class misc
	{
		public static readonly int[] Version = {1, 0, 1};
	}
}
