/*
 * An ISSEditor with no state of its own: Load ignores its argument, Save returns null, and every
 * state counts as valid.
 */
using ISSPlugin;
using System;

namespace KKMousePlugin {
	public class EmptyEditor:ISSEditor {

		#region ISSEditor Members

		public void Load(object trigger) {
		}

		public object Save() {
			return null;
		}

		public event EventHandler OnStateChange;

		public bool IsValidSaveState() {
			return true;
		}

		#endregion
	}
}
