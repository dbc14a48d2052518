/*
 * Wraps WeakReference so that Target is read and written as T, cast from the untyped base Target,
 * without keeping the object alive.
 */
using System;

namespace MediaController.ViewModels
{
    public class TypedWeakReference<T> : WeakReference
    {
        public TypedWeakReference(T obj) : base(obj) { }

        public new T Target
        {
            get
            {
                return (T)base.Target;
            }
            set
            {
                base.Target = value;
            }
        }
    }
}
