/*
 * Identifies a batch by database id and priority; ordering uses only Priority, with larger values
 * first, while equality uses only DatabaseId.
 */
using System;

namespace ALLATO.Core.ModelEntities.Persistency.CollectionLoaderHelper
{
    public class SchedulerKey : IComparable<SchedulerKey>
    {
        private Int64 databaseId = -1;

        public Priority Priority
        {
            get;
            set;
        }

        public Int64 DatabaseId
        {
            get
            {
                return this.databaseId;
            }
        }

        public SchedulerKey(Int64 argDatabaseId)
        {
            this.databaseId = argDatabaseId;
        }

        /// <summary>
        /// Compares the other key's priority with this one, reversing the natural order: a High key
        /// against a Low key returns negative, so High sorts first; keys of equal priority compare
        /// as 0 whatever their ids.
        /// </summary>
        public int CompareTo(SchedulerKey argOtherKey)
        {
            // higher priority wins
            return argOtherKey.Priority.CompareTo(Priority);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var otherKey = (SchedulerKey)obj;

            var databaseIdEquals = this.DatabaseId == otherKey.DatabaseId;

            return databaseIdEquals;
        }

        public override int GetHashCode()
        {
            return unchecked((int)this.DatabaseId ^ this.Priority.GetHashCode());
        }
    }
}
