/*
 * Models camera tours as named lists of bookmarks. Each bookmark's Time is the length of the
 * segment ending at that bookmark, so a point in the tour is a running sum of Time values. The
 * collection loads "Tour" elements, saves them inside "Tours", clones them and finds one by name.
 * Each tour answers time queries by walking its bookmarks and adding up Time: total length, the
 * bookmark before or after a moment, the time to a bookmark, and a camera state interpolated
 * between neighbours.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace ZalroFen.Shared {
    public class SceneFileTourCollection : List<SceneFileTour> {

        public SceneFileTourCollection() {
        }

        public SceneFileTourCollection(XmlElement node)
            : this() {
            foreach (XmlNode child in node.ChildNodes) {
                if ((child.Name == "Tour") && (child.NodeType == XmlNodeType.Element)) {
                    this.Add(new SceneFileTour((XmlElement)child));
                }
            }
        }

        public SceneFileTourCollection Clone() {
            SceneFileTourCollection tours = new SceneFileTourCollection();
            foreach (SceneFileTour tour in this) {
                tours.Add(tour.Clone());
            }
            return tours;
        }

        public void Save(XmlNode parent) {
            XmlElement node = parent.OwnerDocument.CreateElement("Tours");
            foreach (SceneFileTour tour in this) {
                tour.Save(node);
            }
            parent.AppendChild(node);
        }

        /// <summary>
        /// Returns the first tour with exactly that name, or null.
        /// </summary>
        public SceneFileTour GetByName(string name) {
            foreach (SceneFileTour tour in this) {
                if (tour.Name == name)
                    return tour;
            }
            return null;
        }

    }

    public class SceneFileTour {

        private string _name;
        private SceneFileBookmarkCollection _marks;

        public SceneFileTour() {
            _name = "";
            _marks = new SceneFileBookmarkCollection();
        }

        public SceneFileTour(XmlElement node)
            : this() {
            if (node.HasAttribute("name"))
                _name = node.GetAttribute("name");
            // Read tour elements
            XmlElement child;
            child = SceneFile.GetChild(node, "Bookmarks");
            if (child != null) {
                _marks = new SceneFileBookmarkCollection(child);
            }
        }

        public SceneFileTour Clone() {
            SceneFileTour tour = new SceneFileTour();
            tour.Name = Name;
            tour.Bookmarks = Bookmarks.Clone();
            return tour;
        }

        /// <summary>
        /// An empty bookmark list writes no Bookmarks element; loading such a tour still yields an
        /// empty list, because the constructor's default stays in place.
        /// </summary>
        public void Save(XmlNode parent) {
            XmlElement node = parent.OwnerDocument.CreateElement("Tour");
            // Save tour attributes
            node.SetAttribute("name", _name);
            // Save bookmarks
            if (_marks.Count > 0)
                _marks.Save(node);
            // Append this node 
            parent.AppendChild(node);
        }

        public string Name {
            [DebuggerStepThrough()]
            get {
                return _name;
            }
            [DebuggerStepThrough()]
            set {
                _name = value;
            }
        }

        /// <summary>
        /// Example: bookmark times 0, 2 and 3 give a length of 5.
        /// </summary>
        public double GetLength() {
            double time = 0;
            foreach (SceneFileBookmark b in _marks) {
                time += b.Time;
            }
            return time;
        }

        public SceneFileBookmarkCollection Bookmarks {
            [DebuggerStepThrough()]
            get {
                return _marks;
            }
            [DebuggerStepThrough()]
            set {
                _marks = value;
            }
        }

        /// <summary>
        /// An exact hit on a running sum returns that stored bookmark itself. Otherwise prevFrame
        /// is the last bookmark ending before time and nextFrame the first ending after it. If only
        /// one of them exists it is returned as is, and an empty tour gives null. Example: times 0,
        /// 4 and 6 with time 7. Sums 0 and 4 set prevFrame, then sum 10 exceeds 7 and picks the
        /// third bookmark.
        /// </summary>
        public SceneFileBookmark GetValueAt(double time) {
            double sum = 0;
            SceneFileBookmark prevFrame = null;
            SceneFileBookmark nextFrame = null;
            foreach (SceneFileBookmark frame in _marks) {
                sum += frame.Time;
                if (sum == time) {
                    return frame;
                } else if (sum > time) {
                    nextFrame = frame;
                    break;
                } else {
                    prevFrame = frame;
                }
            }
            if (prevFrame == null) {
                return nextFrame;
            } else if (nextFrame == null) {
                return prevFrame;
            } else {
                // The segment ending at nextFrame starts at sum - nextFrame.Time, so time becomes
                // the offset into that segment. In the example: 7 - (10 - 6) = 3, and p = 3 / 6 =
                // 0.5.
                time -= sum - nextFrame.Time;
                double p = time / nextFrame.Time;
                SceneFileVector pos;
                SceneFileVector dir;
                SceneFileVector dir2;
                // Each vector is interpolated linearly as prev + (next - prev) * p, with p
                // strictly between 0 and 1 for positive segment times.
                pos = prevFrame.CameraPosition.Add(
                    nextFrame.CameraPosition.Subtract(prevFrame.CameraPosition).Multiply(p));
                dir = prevFrame.CameraDirection.Add(
                    nextFrame.CameraDirection.Subtract(prevFrame.CameraDirection).Multiply(p));
                dir2 = prevFrame.FocusPoint.Add(
                    nextFrame.FocusPoint.Subtract(prevFrame.FocusPoint).Multiply(p));
                SceneFileBookmark frame = new SceneFileBookmark();
                frame.CameraDirection = dir;
                frame.CameraPosition = pos;
                frame.FocusPoint = dir2;
                // The returned frame's Time holds the offset within the segment, not the time from
                // the tour's start.
                frame.Time = time;
                return frame;
            }
        }

        /// <summary>
        /// Returns the bookmark where the segment containing time starts, keeping the last bookmark
        /// whose successor's running sum is still below time. Example: times 0, 4 and 6 with time
        /// 4: the second sum is 4, which is at least 4, so the first bookmark is returned. With one
        /// bookmark, or a time past the end, the last bookmark is returned.
        /// </summary>
        public SceneFileBookmark GetFrameBefore(double time) {
            if (_marks.Count > 0) {
                SceneFileBookmark frame;
                SceneFileBookmark found = _marks[0];
                double sum = found.Time;
                for (int i = 1; i < _marks.Count; i++) {
                    frame = _marks[i];
                    sum += frame.Time;
                    if (sum >= time) {
                        return found;
                    }
                    found = frame;
                }
                return _marks[_marks.Count - 1];
            }
            return null;
        }

        /// <summary>
        /// Returns the first bookmark whose running sum reaches time, or null when time lies beyond
        /// the tour's length. With times 0, 4 and 6, time 4 gives the second bookmark.
        /// </summary>
        public SceneFileBookmark GetFrameAfter(double time) {
            double sum = 0;
            foreach (SceneFileBookmark frame in _marks) {
                sum += frame.Time;
                if (sum >= time) {
                    return frame;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the running sum up to and including the bookmark that compares equal with ==. A
        /// bookmark not in this tour falls back to its own Time.
        /// </summary>
        public double GetTimeToFrame(SceneFileBookmark frame) {
            double sum = 0;
            foreach (SceneFileBookmark b in _marks) {
                sum += b.Time;
                if (b == frame) {
                    return sum;
                }
            }
            return frame.Time;
        }

    }

}
