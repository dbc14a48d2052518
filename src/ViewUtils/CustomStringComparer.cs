using System;
using System.Collections;
using System.Collections.Generic;

namespace MediaController.ViewUtils
{
    public class CustomStringComparer : IComparer
    {
        private Func<object, string> GetValue;
        public void SetFunc(Func<object, string> newFunc)
        {
            this.GetValue = newFunc;
        }

        public int Compare(object x, object y)
        {
            // Throws if SetFunc has not been called. A null value sorts before any string.
            return string.Compare(this.GetValue(x), this.GetValue(y));
        }
    }
}
