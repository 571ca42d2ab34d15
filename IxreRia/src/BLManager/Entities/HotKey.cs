/*
 * Holds one hot key: its id, position, layer, action and macro identifier.
 */
using System;

namespace IxreRia.BLManager.Entities
{
	public class HotKey
	{
		public Guid ID { get; set; }
		public int Position { get; set; }
		public int Layer { get; set; }
		public Action Action { get; set; }
        public Guid MacroGUID { get; set; }
	}
}
