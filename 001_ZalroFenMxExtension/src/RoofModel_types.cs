/*
 * Range spans two vertices along x, and MultiRange groups such spans to tell whether an x value,
 * or a pair of values, falls in a listed span.
 */
using System;
using System.Collections.Generic;

namespace ZalroFen.MxExtension
{
    class Range
    {
        public Vertex Start;
        public Vertex End;

        public Range(Vertex start, Vertex end)
        {
            Start = start;
            End = end;
        }

        public double Length
        {
            get { return End.pt.Subtract(Start.pt).Length; }
        }

        /// <summary>
        /// Both ends count; when Start lies right of End, no x matches.
        /// </summary>
        public bool ContainsX(double x)
        {
            return x >= Start.pt.x && x <= End.pt.x;
        }
    }

    class MultiRange
    {
        List<Range> _ranges;
        public MultiRange()
        {
            _ranges = new List<Range>();
        }

        public void AddRange(Vertex start, Vertex end)
        {
            _ranges.Add(new Range(start, end));
        }

        public bool ContainsX(double x)
        {
            return GetRange(x) != null;
        }

        public bool SameRange(double x, double y)
        {
            Range range1 = GetRange(x);
            Range range2 = GetRange(y);
            // Two values that fall in no span give false.
            return range1 == range2 && range1 != null;
        }

        public IList<Range> Ranges
        {
            get { return _ranges; }
        }

        /// <summary>
        /// Scans in insertion order and returns the first span holding x, so with overlapping spans
        /// the earlier one wins.
        /// </summary>
        private Range GetRange(double x)
        {
            foreach (Range r in _ranges)
            {
                if (r.ContainsX(x))
                {
                    return r;
                }
            }
            return null;
        }

    }
}
