/*
 * Adapts an existing enumerator to IEnumerable so foreach can use it; every call returns that same
 * instance.
 */
using System.Collections;

namespace ZalroFen.MxExtension
{
    public class Enumerable : IEnumerable
    {
        private IEnumerator _enum;

        public Enumerable(IEnumerator e)
        {
            _enum = e;
        }

       
        public IEnumerator GetEnumerator()
        {
            return _enum;
        }
    }
}
