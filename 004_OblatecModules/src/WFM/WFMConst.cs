/*
 * Groups four request statuses, including the Sent status that newly submitted requests receive.
 */
using System;
using System.Collections.Generic;

namespace Oblatec.Modules.WFM
{
	public class WFMConst
	{
		public static List<String> ActiveStates = new List<string>
		{
			"Sent",
			"Received",
			"InProgress",
			"Reported"
		};
	}
}
