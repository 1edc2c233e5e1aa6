using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace Sage.DALRONO.InProductMessaging.Core.Objects
{
    /// <summary>
    /// Container for a list of LiveObjects (message). This container is a Wrapper for a List of LiveObjects
    /// </summary>
    /// <seealso cref="Sage.DALRONO.InProductMessaging.Core.Objects.LiveObject"/>
    /// <seealso cref="Sage.DALRONO.InProductMessaging.Core.Objects.Messages"/>
    public class LiveObjectList
    {
        private LiveObjectComparer _comparer = new LiveObjectComparer();

        /// <summary>
        /// List of LiveObject
        /// </summary>
        public List<LiveObject> Objects { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LiveObjectList()
        {
            Objects = new List<LiveObject>();
        }

        /// <summary>
        /// Sort the list of LiveObjects by next type strategy. NEXT types (Success Center) are sorted to the top of the list.
        /// </summary>
        public void Sort()
        {
            if (Objects != null)
                Objects.Sort(_comparer);
        }

        /// <summary>
        /// Test if the container already contains the given LiveObject
        /// </summary>
        /// <param name="lo">LiveObject to test</param>
        /// <returns>True if the message is found. Otherwise, false is returned.</returns>
        public bool Contains(LiveObject lo)
        {
            int i = Objects.Count-1;
            while(i >= 0)
            {
                var o = Objects[i];
                if(o.ID == lo.ID)
                    return true;
                i--;
            }
            return false;
        }

        /// <summary>
        /// Remove all LiveObjects from the container
        /// </summary>
        public void Clear()
        {
            Objects.Clear();
        }

        /// <summary>
        /// Add the LiveObjects to the container.
        /// </summary>
        /// <param name="lo">LiveObject to be added to the container.</param>
        public void Add(LiveObject lo)
        {
            Objects.Add(lo);
        }

        /// <summary>
        /// Insert the given LiveObject at the given index.
        /// </summary>
        /// <param name="idx">The (index) destination for the message</param>
        /// <param name="lo">The LiveObject to be inserted.</param>
        public void Insert(int idx, LiveObject lo)
        {
            Objects.Insert(idx, lo);
        }

        /// <summary>
        /// Gets the number of LiveObjects in the list
        /// </summary>
        public int Count 
        {
            get
            {
                return Objects.Count;
            }
        }

        /// <summary>
        /// Get the LiveObject at the given index
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public LiveObject this[int i]
        {
            get
            {
                return Objects[i];
            }
        }

        /// <summary>
        /// Remove the given LiveObject from the container if the message is found.
        /// </summary>
        /// <param name="lo">LiveObject to be removed.</param>
        public void Remove(LiveObject lo)
        {
            Objects.Remove(lo);
        }

        public void Remove(Guid g)
        {
            for (int i = Objects.Count - 1; i >= 0; i--)
            {
                LiveObject lo = Objects[i];
                if (lo.ID == g)
                {
                    Remove(lo);
                }
            }
        }

        /// <summary>
        /// Move the given LiveObject up within the list/container.
        /// </summary>
        /// <param name="lo">LiveObject / message to be moved up in the container</param>
        public void MoveUp(LiveObject lo)
        {
            if(Objects.Contains(lo))
            {
                int idx = Objects.IndexOf(lo);
                if (idx > 0)
                {
                    Objects.Remove(lo);
                    Objects.Insert(idx - 1, lo);
                }
            }
        }

        /// <summary>
        /// Move the given LiveObject down within the list/container.
        /// </summary>
        /// <param name="lo">LiveObject / message to be moved down in the container</param>
        public void MoveDown(LiveObject lo)
        {
            if (Objects.Contains(lo))
            {
                int idx = Objects.IndexOf(lo);
                if (idx < Objects.Count - 1)
                {
                    Objects.Remove(lo);
                    Objects.Insert(idx + 1, lo);
                }
            }
        }

        /// <summary>
        /// Enumerate the messages/LiveObjects of the given type.
        /// </summary>
        /// <param name="type">The type of message enumeration to be constructed</param>
        /// <returns>A list of Live Objects/messages of the given type</returns>
        public IEnumerable<LiveObject> GetObjectsOfType(MessageType type)
        {
            foreach (LiveObject lo in Objects)
            {
                if (type == lo.Type)
                    yield return lo;
            }
        }

        /// <summary>
        /// Filters the list of messages (LiveObjects) based on the filter data attached to the LiveObject.
        /// <see cref="Sage.DALRONO.InProductMessaging.Core.Filters.Filter"/>
        /// </summary>
        /// <param name="parameters">Parameters to use during the attempted match of the LiveObject</param>
        /// <param name="optOuts">Message types that are opted out (not want to be viewed)</param>
        /// <returns>List of message that have successfully passed the match.</returns>
        public IEnumerable<LiveObject> Filter(Interfaces.IInProductMessagingInterop parameters, MessageTypeMap optOuts)
        {
            if (parameters == null)
            {
                foreach (LiveObject lo in Objects)
                {
                    if (!optOuts.IsIncluded(lo.Type))
                        yield return lo;
                }
            }
            else
            {
                foreach (LiveObject lo in Objects)
                {
                    if (!optOuts.IsIncluded(lo.Type) || lo.Saved)
                    {
                        if (lo.Filter == null)
                        {
                            yield return lo;
                        }
                        else
                        {
                            if (lo.Saved)
                            {
                                Logging.Log("Saved Mesage {0}", lo.ID);
                                yield return lo;
                            }
                            else if(lo.Filter.Match(parameters))
                            {
                                Logging.Log("Matched {0}", lo.ID);
                                yield return lo;
                            }
                            else
                            {
                                Logging.Log("Did now match {0}", lo.ID);
                            }
                        }
                    }
                }            
            }
        }
    }

    /// <summary>
    /// Comparer to share strategy for comparing the contents of the Live Object List Container.
    /// </summary>
    public class LiveObjectComparer : IComparer<LiveObject>
    {
        /// <summary>
        /// Compares two Live Objects. Only valid NEXT message are to be Sorted to the top of the list. 
        /// </summary>
        /// <param name="x">Left hand message object</param>
        /// <param name="y">Right hand message object</param>
        /// <returns>0 = both messages are equal </returns>
        /// <returns>-1 = x is more important</returns>
        /// <returns>1 = y is more important</returns>
        public int Compare(LiveObject x, LiveObject y)
        {
            if (x == null || y == null)
                return 0;

            if (x.Type == MessageType.NEXT && x.Read == false)
                return (y.Type == MessageType.NEXT && y.Read == false) ? 0 : -1;

            if (y.Type == MessageType.NEXT && y.Read == false)
                return 1;

            return 0;
        }
    }
}
