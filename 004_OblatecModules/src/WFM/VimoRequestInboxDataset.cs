/*
 * Holds a list of requests together with lists of entities keyed by string, and has no behavior of
 * its own.
 */
using System;
using System.Collections.Generic;
using Oblatec.Core.DataAccess;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Modules.WFM
{
	public class VimoRequestInboxDataset
	{
		public List<Request> Requests { get; set; }
		public Dictionary<string, List<Object>> PayloadEntities { get; set; }
	}
}
