/*
 * Orders objects by an integer key that a caller-supplied function computes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MediaController.ViewUtils
{
    public class CustomIntComparer : IComparer
    {
        private Func<object, int> GetValue;
        public void SetFunc(Func<object, int> newFunc)
        {
            this.GetValue = newFunc;
        }

        /// <summary>
        /// Throws if SetFunc was never called; keys 3 and 7 give a negative result.
        /// </summary>
        public int Compare(object x, object y)
        {
            return this.GetValue(x).CompareTo(this.GetValue(y));
        }
    }
}
