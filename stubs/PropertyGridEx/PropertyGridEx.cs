// Stand-in for the PropertyGridEx control, which no registry serves: only the members that
// UC_Settings uses. A PropertyGrid that shows its Item collection as its properties and hands
// out its own tool bar and help labels. Mono's grid rebuilds its tool bar each time it reloads
// its object, so the buttons a caller added are put back after every reload.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PropertyGridEx
{
    public class PropertyGridEx : PropertyGrid
    {
        private readonly CustomPropertyCollection _item = new CustomPropertyCollection();
        private readonly List<ToolStripItem> _buttons = new List<ToolStripItem>();
        private bool _showCustomProperties;

        public PropertyGridEx()
        {
            ToolStrip = Controls.OfType<ToolStrip>().First();
            ToolStrip.ItemAdded += delegate(object sender, ToolStripItemEventArgs e)
            {
                if (e.Item.GetType().DeclaringType != typeof(PropertyGrid) && !_buttons.Contains(e.Item))
                {
                    _buttons.Add(e.Item);
                }
            };
            Label[] labels = Labels(this).ToArray();
            DocCommentTitle = labels.First(l => l.Font.Bold);
            DocCommentDescription = labels.First(l => l != DocCommentTitle);
        }

        public ToolStrip ToolStrip { get; private set; }

        public Label DocCommentTitle { get; private set; }

        public Label DocCommentDescription { get; private set; }

        public Image DocCommentImage { get; set; }

        public CustomPropertyCollection Item
        {
            get { return _item; }
        }

        /// <summary>
        /// When set, the grid shows the Item collection instead of SelectedObject's properties.
        /// </summary>
        public bool ShowCustomProperties
        {
            get { return _showCustomProperties; }
            set
            {
                _showCustomProperties = value;
                if (value)
                {
                    SelectedObject = new CustomPropertyView(_item);
                }
            }
        }

        /// <summary>
        /// Mono's grid places its tool bar by docking; it stays on top whatever Dock a caller sets.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            if (ToolStrip != null)
            {
                ToolStrip.Dock = DockStyle.Top;
            }
            base.OnLayout(e);
        }

        protected override void OnSelectedObjectsChanged(EventArgs e)
        {
            ToolStrip.Items.AddRange(_buttons.Where(b => !ToolStrip.Items.Contains(b)).ToArray());
            base.OnSelectedObjectsChanged(e);
        }

        private static IEnumerable<Label> Labels(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is Label)
                {
                    yield return (Label)child;
                }
                foreach (Label label in Labels(child))
                {
                    yield return label;
                }
            }
        }
    }
}
