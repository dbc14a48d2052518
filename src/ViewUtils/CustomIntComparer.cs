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

        public int Compare(object x, object y)
        {
            // The subtraction can overflow and give the wrong sign when the values are far apart,
            // for example int.MaxValue minus -1.
            return this.GetValue(x) - this.GetValue(y);
        }
    }
}
