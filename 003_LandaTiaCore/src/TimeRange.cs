/*
 * Immutable span of time in which DateTime.MinValue and DateTime.MaxValue mark an open start or
 * end. The comparisons below treat those markers as ordinary values, so an open end contains every
 * later time.
 */
using System;

namespace LandaTia.Core
{


    public class TimeRange
    {
        private readonly DateTime start;
        private readonly DateTime end;

        public TimeRange(DateTime start, DateTime end)
        {
            this.start = start;
            this.end = end;
        }

        public DateTime Start
        {
            get { return start; }
        }

        public DateTime End
        {
            get { return end; }
        }

        public bool HasStart
        {
            get { return start != UnboundedStartTime; }
        }

        public bool HasEnd
        {
            get { return end != UnboundedEndTime; }
        }

        public bool IsBounded
        {
            get { return HasStart && HasEnd; }
        }

        public TimeSpan Duration
        {
            // Any open side makes the duration TimeSpan.MaxValue instead of subtracting the
            // markers.
            get { return !HasStart || !HasEnd ? TimeSpan.MaxValue : End - Start; }
        }

        public bool Contains(DateTime time)
        {
            // Half-open: the start is included and the end is not, so 11:00 falls outside
            // 10:00-11:00.
            return time >= Start && time < End;
        }

        public bool Contains(TimeRange other)
        {
            // Unlike the point test, a range that ends exactly at End still counts as contained.
            return other.Start >= Start && other.End <= End;
        }

        public bool Overlaps(TimeRange other)
        {
            // The comparisons are strict, so ranges that only touch, like 10:00-11:00 and
            // 11:00-12:00, do not overlap.
            return other.Start < End && Start < other.End;
        }

        public TimeRange Union(TimeRange other)
        {
            // The result spans both ranges and fills any gap: 1:00-2:00 joined with 5:00-6:00
            // gives 1:00-6:00.
            DateTime newStart = other.Start < Start ? other.Start : Start;
            DateTime newEnd = other.End > End ? other.End : End;
            return new TimeRange(newStart, newEnd);
        }

        public override bool Equals(object other)
        {
            if (!(other is TimeRange))
            {
                return false;
            }

            var otherRange = (TimeRange)other;
            return otherRange.Start == Start && otherRange.End == End;
        }

        public override int GetHashCode()
        {
            return Start.GetHashCode() ^ End.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", Start, End);
        }

        public static DateTime UnboundedStartTime
        {
            get { return DateTime.MinValue; }
        }

        public static DateTime UnboundedEndTime
        {
            get { return DateTime.MaxValue; }
        }
    }
}
