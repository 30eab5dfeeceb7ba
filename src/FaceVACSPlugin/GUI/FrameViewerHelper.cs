/*
 * Extends Image so added visuals, such as a drawing overlay, become its visual children. The
 * VisualChildrenCount and GetVisualChild overrides report only this collection, which the
 * constructor creates with this element as its parent.
 */
namespace FaceVACSPlugin.GUI
{
    using System.Windows.Controls;
    using System.Windows.Media;

    public class FrameViewerHelper : Image
    {
        VisualCollection _children;

        public void AddVisual(Visual visual)
        {
            this._children.Add(visual);
        }

        public void RemoveVisual(Visual visual)
        {
            this._children.Remove(visual);
        }

        public FrameViewerHelper()
        {
            this._children = new VisualCollection(this);
        }

        protected override int VisualChildrenCount
        {
            get { return this._children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this._children[index];
        }
    }
}
