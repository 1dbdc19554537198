/*
 * Checks CorrespondingPointCollection: the ids handed out by GetNextAvailableId, the selection and
 * the id that follows it, and change notifications from points and from the selection. It also
 * checks a clone that keeps its own selection and the conversion into the engine's point array.
 */
using System.Collections.Generic;
using ALLATO.Core.Correspondence;
using Xunit;

namespace ALLATO.Tests.Import
{
    public class CorrespondingPointsTests
    {
        [Fact]
        public void PointsGetFreeIdsTrackSelectionAndGoToTheEngine()
        {
            var points = new CorrespondingPointCollection();
            var changes = new List<string>();
            points.CollectionOrContentChanged += (s, e) => changes.Add(e.PropertyName);

            // Each id is fetched before its point is added, so the empty collection gives 1 and
            // then 2.
            points.Add(new CorrespondingPoint(points.GetNextAvailableId(), 10, 20));
            points.Add(new CorrespondingPoint(points.GetNextAvailableId(), 30, 40));
            Assert.Equal(new[] { 1, 2 }, new[] { points[0].Id, points[1].Id });

            points.SelectedIndex = 0;
            // With the first point, id 1, selected, GetNextId is expected to return 2.
            Assert.Equal(2, points.GetNextId());
            points[1].SetPosition(35, 45);
            // Moving a point raises CollectionOrContentChanged with the position property name.
            Assert.Contains(CorrespondingPoint.CorrespondingPointPositionProperty, changes);

            // The clone is taken before the removal, so it keeps both points, the moved position
            // and selection index 0.
            var copy = (CorrespondingPointCollection)points.Clone();
            points.RemoveAt(0);
            // Removing the selected point clears the selection in the original only.
            Assert.Null(points.SelectedItem);
            Assert.Equal(0, copy.SelectedIndex);

            var engine = copy.ToICCorrespondencePointArray();
            Assert.Equal(2, engine.Length);
            Assert.Equal(2, engine[1].id);
            Assert.Equal(35, engine[1].x);
            Assert.Equal(45, engine[1].y);
            // The copy holds ids 1 and 2, so the next free id is 3.
            Assert.Equal(3, copy.GetNextAvailableId());
        }

        [Fact]
        public void RemovingTheSelectedPointAnnouncesTheSelectionChange()
        {
            var points = new CorrespondingPointCollection();
            points.Add(new CorrespondingPoint(1, 10, 20));
            points.Add(new CorrespondingPoint(2, 30, 40));
            points.SelectedIndex = 1;
            var changes = new List<string>();
            // Subscribing after the setup records only the changes caused by the removal.
            points.CollectionOrContentChanged += (s, e) => changes.Add(e.PropertyName);

            points.RemoveAt(1);

            // Removing the selected point leaves no selection, shown as -1, and the change must be
            // announced.
            Assert.Equal(-1, points.SelectedIndex);
            Assert.Contains(CorrespondingPointCollection.CorrespondingPointCollectionSelectionProperty, changes);
        }
    }
}
