/*
 * A list of hotspots with a lookup by id that returns the first match or null.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace IxreRia.BLManager.Entities
{
	public class Hotspots : List<Hotspot>
	{
		public Hotspot this[Guid hotspotId]
		{
			get
			{
				foreach (Hotspot hs in this)
				{
					if (hs.Id.Equals(hotspotId))
						return hs;
				}
				return null;
			}
		}
	}
}
