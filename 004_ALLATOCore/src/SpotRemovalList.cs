using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;

using ImgCore;
using ALLATO.Framework;
using ALLATO.Core.SpotRemoval;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core
{
    /// <summary>
    /// This class represents a collection of spots.
    /// </summary>
    [Serializable]
    public class SpotRemovalList : ISerializable, ICloneable
    {
        // These are constants that define what the property that triggered a propertychange event.
        // You normally don't need to bother with these - use them only in your own handlers that need to
        // know the specific reason why the handler was fired.
        public const string SpotListSelectedSpotProperty = "SelectedSpot";
        public const string SpotListSpotAddedProperty = "SpotAdded";
        public const string SpotListSpotRemovedProperty = "SpotRemoved";

        private int selectedSpotID;

        private ImgCore.IC_SpotRemovalList icSpotList;
        private List<Spot> spotList;

        /// <summary>
        /// Create an empty SpotRemovalList object.
        /// </summary>
        public SpotRemovalList() {
            Initialize();
        }

        UndoManager mUndoManager = null;
        public UndoManager UndoManager {
            get { return mUndoManager; }
            set {
                mUndoManager = value;
                // Spots that are already in the list are switched to the new manager as well.
                if (spotList != null) {
                    foreach (var spot in spotList) {
                        spot.UndoManager = UndoManager;
                    }
                }
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="list">Source object.</param>
        public SpotRemovalList(IC_SpotRemovalList list, int selectedSpot)
        {
            // The spots write their changes into the arrays of the given object, because the
            // arrays are shared by reference and not copied.
            icSpotList = list;
            // No handlers can be attached yet, so this raises no event.
            SelectedSpot = selectedSpot;

            spotList = new List<Spot>(100);
            for (int i = 0; i < list.count; ++i) {
                Spot s = new Spot(list.spot_size[i], list.spot_pos[i],
                                list.clone_pos[i], list.spot_type[i]);
                // ID is set before the handler is attached, so this assignment is not forwarded.
                s.ID = i;
                s.PropertyChanged += new PropertyChangedEventHandler(spot_PropertyChanged);
                spotList.Add(s);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void spot_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Spot s = sender as Spot;
            if (s != null) {
                switch (e.PropertyName) {
                case Spot.SpotClonePositionProperty:
                    // Each spot's ID must equal its index in both spotList and the parallel native
                    // arrays, since the change is written to slot s.ID.
                    this.icSpotList.clone_pos[s.ID] = s.ClonePosition;
                    this.spotList[s.ID] = s;
                  break;
                case Spot.SpotPositionProperty:
                    this.icSpotList.spot_pos[s.ID] = s.Position;
                    this.spotList[s.ID] = s;
                  break;
                case Spot.SpotRadiusProperty:
                    this.icSpotList.spot_size[s.ID] = s.Radius;
                    this.spotList[s.ID] = s;
                  break;
                case Spot.SpotTypeProperty:
                    this.icSpotList.spot_type[s.ID] = s.Type;
                    this.spotList[s.ID] = s;
                  break;
                case Spot.SpotIDProperty:
                    this.spotList[s.ID] = s;
                  break;
                }
            }

            // The spot's own event is forwarded unchanged, so list listeners also receive the spot
            // property names (Radius, Position, ClonePosition, Type, ID).
            if (PropertyChanged != null) {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Private method that initializes the object.
        /// </summary>
        private void Initialize() {
            icSpotList = CreateEmptyICList();
            spotList = new List<Spot>(100);
            // The native enable flag starts at 0, so this changes it, but no handler is attached
            // yet to receive the event.
            Enable = true;
        }

        private IC_SpotRemovalList CreateEmptyICList()
        {
            // Every native array has a fixed 100 slots, and count says how many of them are in
            // use.
            return new IC_SpotRemovalList() {
                clone_pos = new IC_POINTF[100],
                spot_pos = new IC_POINTF[100],
                spot_size = new float[100],
                spot_type = new IC_SpotRemovalType[100]
            };
        }

        /// <summary>
        /// Return/set currently selected spot. Set causes a propertyschanged event on the list of spots declared in SpotListSelectedSpotProperty.
        /// </summary>
        public int SelectedSpot {
            get {
                return selectedSpotID;
            }
            set {
                // An event is raised only when the value actually changes.
                if (selectedSpotID != value) {
                    selectedSpotID = value;
                    if (PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs(SpotListSelectedSpotProperty));
                    }
                }
            }
        }

        /// <summary>
        /// Return the underlying ImageCore object.
        /// </summary>
        public IC_SpotRemovalList IC_SpotList {
            get { return icSpotList; }
        }

        /// <summary>
        /// Return a read-only list of Spots.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<SpotRemovalList.Spot> SpotList {
            // A new wrapper is made on each call, and it is a live read-only view of the inner
            // list, not a copy.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<SpotRemovalList.Spot>(spotList); }
        }

        /// <summary>
        /// Return number of spots in the list.
        /// </summary>
        public int Count {
            // This reads the native count, which is the count the add and remove paths keep equal
            // to spotList.Count.
            get { return icSpotList.count; }
        }

        public bool Enable {
            get { return icSpotList.enable != 0; }
            set {
                var e = value ? 1 : 0;
                // An event is raised only when the value actually changes.
                if (e != icSpotList.enable) {
                    icSpotList.enable = e;
                    if (PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs(SpotListSelectedSpotProperty));
                    }
                }
            }
        }

        /// <summary>
        /// Remove spot knowing the spot instance.
        /// </summary>
        /// <param name="spot"></param>
        internal void RemoveSpotNoUndo(Spot spot) {
            // A spot that is not in the list gives IndexOf -1, so the call throws
            // IndexOutOfRangeException.
            RemoveSpotNoUndo(spotList.IndexOf(spot));
        }

        public void RemoveSpot(int index) {
            if (index < 0 || index > 99) {
                throw new IndexOutOfRangeException();
            }
            Spot s = spotList[index];
            UndoManager mng = UndoManager;
            if (mng != null) {
                mng.Do(new RemoveSpotAction(this, s));
            }
            else {
                RemoveSpotNoUndo(index);
            }
        }

        /// <summary>
        /// Remove a spot without registering the undo twin.
        /// </summary>
        /// <param name="index">Index of the spot to remove.</param>
        internal void RemoveSpotNoUndo(int index)
        {
            if (index < 0 || index > 99) {
                throw new IndexOutOfRangeException();
            }

            Spot s = spotList[index];
            s.PropertyChanged -= spot_PropertyChanged;
            // The handler is detached before removal so that later edits to the removed spot no
            // longer write into the slot of its old ID.
            spotList.Remove(s);

            // Reposition the rest of the spots
            for (int i = 0; i < 100; i++) {
                if (i >= index) {
                    if (spotList.Count > i) {
                        spotList[i].ID = i;
                        SetICSpot(i, spotList[i]);
                    }
                    else {
                        SetICSpot(i, Spot.Empty);
                    }
                }
            }
            icSpotList.count = spotList.Count;
            // Removing a spot always re-enables the list, and no Enable change event is raised for
            // it.
            icSpotList.enable = 1;

            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(SpotListSpotRemovedProperty));
            }
        }

        public void AddSpot(Spot spot) {
            UndoManager mng = UndoManager;
            if (mng != null) {
                mng.Do(new AddSpotAction(this, spot));
            }
            else {
                AddSpotNoUndo(spot);
            }
        }

        /// <summary>
        /// Adds a spot to the list.
        /// </summary>
        /// <param name="spot"></param>
        public bool AddSpotNoUndo(Spot spot)
        {
            // The slot index is taken from the native count before the add, so it matches the new
            // spot's ID only while count and spotList stay in step.
            int index = Count;
            if (index >= 100) {
                Log.LogLine(Log.TraceLevel.ERROR, Log.TraceTag.FTRACE_APP,
                    "Warning: Number of spots exceeded maximum - can't add any more spots");
                // A full list of 100 spots is logged and rejected with false, and no exception is
                // thrown.
                return false;
            }
            spotList.Add(spot);
            // ID is set before the handler is attached, so the list does not receive this ID
            // change.
            spot.ID = spotList.Count - 1;
            spot.PropertyChanged += new PropertyChangedEventHandler(spot_PropertyChanged);

            SetICSpot(index, spot);
            icSpotList.count++;
            // Spots added here take the list's current undo manager, and existing spots are
            // updated by the UndoManager setter.
            spot.UndoManager = UndoManager;

            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(SpotListSpotAddedProperty));
            }

            return true;
        }

        public Spot GetSpot(int index) {
            // Only the fixed 0..99 range is checked here, so an index at or above Count still
            // throws, from the read-only collection.
            if (index < 0 || index > 99) {
                throw new IndexOutOfRangeException();
            }
            return SpotList[index];
        }

        public Spot GetSelectedSpot() {
            // SelectedSpot is a plain int with no range check, so this throws when it does not
            // name an existing spot.
            return GetSpot(SelectedSpot);
        }

        // Copy the selected spot data to the corresponding fields in the ImageCore object
        private void SetICSpot(int index, Spot spot)
        {
            icSpotList.spot_pos[index].x = spot.Position.x;
            icSpotList.spot_pos[index].y = spot.Position.y;

            icSpotList.spot_size[index] = spot.Radius;
            icSpotList.spot_type[index] = spot.Type;

            icSpotList.clone_pos[index].x = spot.ClonePosition.x;
            icSpotList.clone_pos[index].y = spot.ClonePosition.y;
        }

        /// <summary>
        /// Helper method for serialization - turns a 2-dimensional float into a string, 
        /// with the (invariant) culture such that you can compare it to other created with this method.
        /// </summary>
        /// <param name="f1"></param>
        /// <param name="f2"></param>
        /// <returns></returns>
        private static string StrFloatCommaPair_6_6(float f1, float f2) {
            return StrFloatX(f1, 6) + "," + StrFloatX(f2, 6);
        }
        private static string StrFloatX(float val, int precision) {
            // The invariant culture keeps '.' as the decimal separator, so it never clashes with
            // the ',' that separates fields. An alignment of 0 adds no padding.
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0, 0:f" + precision + "}", val);
        }
        private static string StrFloat6(float val) {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0, 0:f6}", val);
        }

        /// <summary>
        /// Returns a string value that captures the state in the spot list object.
        /// </summary>
        /// <returns></returns>
        public string Serialize() {
            var sb = new StringBuilder(100);
            IC_SpotRemovalList ol = IC_SpotList;
            // The format is
            // sel;val;val;val;val;val, where sel = selected spot, and val can be 0 or more.
            // an individual spot has the form
            // spotType,x,y,spotSize, clonex, cloney
            // for floatX, we use "float.ToString("f6")" and convert it back using float.Parse()
            // for 'vanilla' spots, the clone position is left out.
            sb.Append(SelectedSpot);
            // Example: selected spot 0 with one non-clone spot of type value n at (10.5, 20) with
            // radius 5 gives "0;n,10.500000,20.000000,5.000000". Values are rounded to six
            // decimals, so a round trip may lose precision.
            for (int i = 0; i < ol.count; ++i) {
                sb.Append(";");
                sb.Append((int)ol.spot_type[i]);
                sb.Append(',');
                sb.Append(StrFloatCommaPair_6_6(ol.spot_pos[i].x, ol.spot_pos[i].y));
                sb.Append(',');
                sb.Append(StrFloat6(ol.spot_size[i]));
                if (ol.spot_type[i] == IC_SpotRemovalType.spotRemovalClone) {
                    sb.Append(",");
                    sb.Append(StrFloatCommaPair_6_6(ol.clone_pos[i].x, ol.clone_pos[i].y));
                }
            }
            return sb.ToString();
        }

        private static float SafeParseFloat(string val) {
            return float.Parse(val, CultureInfo.InvariantCulture);
        }

        private void Deserialize(String value)
        {
            // are there spots?
            if (String.IsNullOrEmpty(value)) {
                return;
            }
            String[] tokens = value.Split(new char[] { ';' });
            // A string holding only the selected index restores no spots and also leaves
            // SelectedSpot unchanged.
            if (tokens == null || tokens.Length <= 1) {
                return;
            }

            int count = tokens.Length - 1;
            if (count <= 0) {
                return;
            }

            // A non-numeric first token throws out of the constructor, because only per-spot
            // parsing is caught.
            SelectedSpot = Convert.ToInt32(tokens[0]);
            Enable = true;

            int i = 0, j = 1;
            while (i < count) {
                string[] pieces = tokens[j].Split(new char[] { ',' });
                try {
                    int type = Convert.ToInt32(pieces[0]);
                    // type, x1,y1, spot_size
                    if (type == (int)IC_SpotRemovalType.spotRemovalClone) {
                        // Field order in a token is type, x, y, radius, then clone x, clone y. The
                        // radius comes from pieces[3].
                        var spot = new Spot(
                            SafeParseFloat(pieces[3]),
                            SafeParseFloat(pieces[1]), SafeParseFloat(pieces[2]),
                            SafeParseFloat(pieces[4]), SafeParseFloat(pieces[5]),
                            (IC_SpotRemovalType)type);

                        // More than 100 stored spots are dropped by AddSpotNoUndo with a log
                        // entry.
                        AddSpotNoUndo(spot);
                    } else {
                        var spot = new Spot(
                            SafeParseFloat(pieces[3]),
                            SafeParseFloat(pieces[1]), SafeParseFloat(pieces[2]),
                            (IC_SpotRemovalType)type);
                        AddSpotNoUndo(spot);
                    }
                }
                catch (Exception exc) {
                    // A malformed spot token is logged and skipped and the rest are still loaded,
                    // so later spots move to lower indices.
                    Log.LogLine(Log.TraceLevel.WARNING, Log.TraceTag.FTRACE_IMAGECORE,
                        "Exception '{0}' in Components.ParseSpots", exc.Message);
                }
                i++;
                j++;
            }
        }

        public SpotRemovalList(String serializedList)
        {
            Initialize();
            Deserialize(serializedList);
        }

        #region ISerializable Members

        /// <summary>
        /// Only the text form is stored, so undo manager and subscribers are not carried across
        /// binary serialization.
        /// </summary>
        private SpotRemovalList(SerializationInfo info, StreamingContext context) : this((string)info.GetValue("data", typeof(string))) {
        }

        /// <summary>
        /// Get the object data for the serialization subsystem.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("data", Serialize());
        }
        #endregion

        /// <summary>
        /// This class represents (and encapsulates) a single entry in the list.
        /// </summary>
        public class Spot
        {
            /// <summary>
            /// This constant gets supplied as propertyname in the propertychanged event
            /// whenever the radius of a source changes.
            /// </summary>
            public const string SpotRadiusProperty = "Radius";

            /// <summary>
            /// This constant gets supplied as propertyname in the propertychanged event
            /// whenever the position of a source changes.
            /// </summary>
            public const string SpotPositionProperty = "Position";

            /// <summary>
            /// This constant gets supplied as propertyname in the propertychanged event
            /// whenever the clone position of a source changes.
            /// </summary>
            public const string SpotClonePositionProperty = "ClonePosition";

            /// <summary>
            /// This constant gets supplied as propertyname in the propertychanged event
            /// whenever the type of a source changes.
            /// </summary>
            public const string SpotTypeProperty = "Type";

            /// <summary>
            /// This constant gets supplied as propertyname in the propertychanged event
            /// whenever the ID of a source changes.
            /// </summary>
            public const string SpotIDProperty = "ID";

            private float radius;
            private IC_POINTF position;
            private IC_POINTF clonePosition;
            private IC_SpotRemovalType type;
            private int id;
            public UndoManager UndoManager { get; set; }

            /// <summary>
            /// This event gets fired whenever the radius, position, clone position, type or ID of a source entry changes.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            public Spot(float radius, IC_POINTF position, IC_POINTF clonePosition, IC_SpotRemovalType type)
            {
                this.radius = radius;
                this.position = position;
                // No handlers exist during construction, so setting through the property and
                // SetTypeNoUndo raises no events.
                ClonePosition = clonePosition;
                SetTypeNoUndo(type);
            }

            public Spot(float radius, float positionX, float positionY, float clonePosX, float clonePosY, IC_SpotRemovalType type)
            {
                this.radius = radius;
                position = new IC_POINTF() { x = positionX, y = positionY };
                ClonePosition = new IC_POINTF() { x = clonePosX, y = clonePosY };
                SetTypeNoUndo(type);
            }

            public Spot(float radius, float positionX, float positionY, IC_SpotRemovalType type)
            {
                this.radius = radius;
                position = new IC_POINTF() { x = positionX, y = positionY };
                SetTypeNoUndo(type);
            }

            /// <summary>
            /// The copy starts with ID 0, no undo manager and no subscribers.
            /// </summary>
            public Spot(Spot spot)
                : this(spot.radius, spot.Position, spot.ClonePosition, spot.Type) {
            }

            public static Spot Empty {
                // Passes zero radius, origin position and the zero type value, and is used to
                // clear unused native slots.
                get { return new Spot(0, 0, 0, 0); }
            }

            public void SetBounds(float radius, IC_POINTF position) {
                UndoManager mng = UndoManager;
                if (mng != null) {
                    mng.Do(new SetSpotBoundsAction(this, radius, position));
                } else {
                    SetBoundsNoUndo(radius, position);
                }
            }

            internal void SetBoundsNoUndo(float radius, IC_POINTF position) {
                bool propRadiusChanged = false, propPositionChanged = false;
                // Both fields are updated before any event fires, so a Radius handler already sees
                // the new position. Radius is raised before Position.
                if (this.radius != radius) {
                    this.radius = radius;
                    propRadiusChanged = true;
                }
                if (this.position.x != position.x || this.position.y != position.y) {
                    this.position = position;
                    propPositionChanged = true;
                }
                if (PropertyChanged != null) {
                    if (propRadiusChanged) {
                        PropertyChanged(this, new PropertyChangedEventArgs(SpotRadiusProperty));
                    }
                    if (propPositionChanged) {
                        PropertyChanged(this, new PropertyChangedEventArgs(SpotPositionProperty));
                    }
                }
            }

            /// <summary>
            /// Return spot radius. Changes through SetBounds cause a propertyschanged event declared in SpotRadiusProperty.
            /// </summary>
            public float Radius { 
                get { return radius; }
            }

            /// <summary>
            /// Return spot position. Changes through SetBounds cause a propertyschanged event declared in SpotPositionProperty.
            /// </summary>
            public IC_POINTF Position {
                get { return position; }
            }

            /// <summary>
            /// Return/set spot clone position. Set causes a propertyschanged event declared in SpotClonePositionProperty.
            /// </summary>
            public IC_POINTF ClonePosition {
                get { return clonePosition; }
                set {
                    if (clonePosition.x != value.x || clonePosition.y != value.y) {
                        clonePosition = value;
                        if (PropertyChanged != null) {
                            PropertyChanged(this, new PropertyChangedEventArgs(SpotClonePositionProperty));
                        }
                    }
                }
            }

            /// <summary>
            /// Return spot type. Changes through SetType cause a propertyschanged event declared in SpotTypeProperty.
            /// </summary>
            public IC_SpotRemovalType Type {
                get { return type; }
            }

            public void SetType(IC_SpotRemovalType newType) {
                UndoManager mng = UndoManager;
                if (mng != null) {
                    mng.Do(new SetSpotTypeAction(this, newType));
                }
                else {
                    SetTypeNoUndo(newType);
                }
            }

            internal void SetTypeNoUndo(IC_SpotRemovalType newType) {
                if (type != newType) {
                    type = newType;
                    if (PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs(SpotTypeProperty));
                    }
                }
            }

            internal int ID {
                get { return id; }
                set {
                    // A changed ID raises SpotIDProperty, which the list uses to put the spot back
                    // at spotList[ID].
                    if (id != value) {
                        id = value;
                        if (PropertyChanged != null) {
                            PropertyChanged(this, new PropertyChangedEventArgs(SpotIDProperty));
                        }
                    }
                }
            }
        }

        public object Clone() {
            // The copy goes through the text form, so positions are rounded to six decimals, it
            // has no undo manager or subscribers, and it always comes back enabled because Enable
            // is not stored.
            return new SpotRemovalList(Serialize());
        }
    }
}
