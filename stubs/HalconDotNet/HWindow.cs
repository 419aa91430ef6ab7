// Stand-in for MVTec HALCON's graphics window (HWindow) and its Windows Forms control (HWindowControl).
// Nothing is rendered: the window keeps what was last set or drawn on it, for the caller to read back.
using System.Collections.Generic;
using System.Windows.Forms;

namespace HalconDotNet
{
    /// <summary>
    /// Each control creates one window bound to itself, and that window's Width and Height follow
    /// the control's size.
    /// </summary>
    public class HWindow
    {
        private readonly Control owner;

        internal HWindow(Control owner)
        {
            this.owner = owner;
        }

        public HTuple Part { get; internal set; } = new HTuple();
        public string Color { get; private set; } = "white";
        public string Font { get; private set; } = "";
        public int TextRow { get; internal set; }
        public int TextColumn { get; internal set; }
        public string Text { get; internal set; } = "";
        public List<HObject> Objects { get; } = new List<HObject>();

        internal int Width
        {
            get { return owner.Width; }
        }

        internal int Height
        {
            get { return owner.Height; }
        }

        public static implicit operator HTuple(HWindow window)
        {
            return new HTuple(new object[] { window });
        }

        public void ClearWindow()
        {
            Objects.Clear();
            Text = "";
        }

        public void SetColor(string color)
        {
            Color = color;
        }

        public void SetFont(string font)
        {
            Font = font;
        }

        public void SetTposition(int row, int column)
        {
            TextRow = row;
            TextColumn = column;
        }

        public void WriteString(HTuple text)
        {
            // Replaces any earlier text, unlike HALCON, which draws each string into the window.
            Text = text.ToString();
        }
    }

    public class HWindowControl : UserControl
    {
        public HWindowControl()
        {
            HalconWindow = new HWindow(this);
        }

        public HWindow HalconWindow { get; private set; }
    }
}
