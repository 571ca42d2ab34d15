using System;
using System.Collections.Generic;
using IxreRia.Actions;

namespace IxreRia.BLManager
{
    /// <summary>
    /// The kinds of macro steps an action can be built from, in the order the editors offer them.
    /// </summary>
    public class ActionCategories : List<ActionType>
    {
        public ActionCategories()
        {
            foreach (ActionType actionType in Enum.GetValues(typeof(ActionType)))
            {
                Add(actionType);
            }
        }
    }
}
