/*
 * Drives the 3D view window from the test thread. It opens the view from MainForm's View menu and
 * runs every control action on the view's own thread through Invoke. It reads private fields by
 * reflection to check the frame count, camera, hover state and viewport. Each test runs inside
 * WithView, which loads a one-oxygen file, opens the view, runs the action and closes the view
 * again in a finally block before the main form is disposed. WaitFor polls whenever the view's
 * thread has to catch up first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Program.Tests
{
    public class View3DTests
    {
        const string Oxygen = "<formula><atom i='0' p='8' m='16' c='0' x='0' y='0'/></formula>";

        static bool WaitFor(Func<bool> condition)
        {
            // 200 tries at 50 ms each give roughly ten seconds. After that the method returns
            // false, and every caller asserts on the result.
            for (int i = 0; i < 200; i++)
            {
                if (condition())
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// View > 3D view, then waits until the view runs on its own thread and has drawn a frame.
        /// </summary>
        internal static View3D Open(MainForm main)
        {
            ToolStripMenuItem view = (ToolStripMenuItem)main.MainMenuStrip.Items["viewToolStripMenuItem"];
            view.DropDownItems["view3DToolStripMenuItem"].PerformClick();
            View3D view3D = null;
            // Clicking the menu item does not return the form, so the view is looked up in
            // Application.OpenForms; the assignment inside the lambda keeps what was found.
            Assert.True(WaitFor(() => (view3D = Application.OpenForms.OfType<View3D>().FirstOrDefault()) != null));
            // The frame count is read on the view's thread. A positive count shows that the render
            // loop has drawn at least once before any test touches the view.
            Assert.True(WaitFor(() => On(view3D, () => (long)Field(view3D, "total_frames") > 0)));
            return view3D;
        }

        /// <summary>
        /// File > Close this window, then waits until the view is disposed, so no other form is made
        /// while it closes.
        /// </summary>
        internal static void Close(MainForm main, View3D view3D)
        {
            // The click runs on the view's thread, which owns the view's menu.
            On(view3D, () => Menu(view3D, "fileToolStripMenuItem", "exitToolStripMenuItem").PerformClick());
            bool closed = WaitFor(() => view3D.IsDisposed);
            if (!closed)
            {
                // Hiding it ends its loop, so that a failed close does not keep the run from ending.
                On(view3D, view3D.Hide);
                WaitFor(() => view3D.IsDisposed);
            }
            // This is asserted only after the fallback above, so a failed close still does not
            // leave a live view behind.
            Assert.True(closed);
            // Closing the view must leave the main form open.
            Assert.False(main.IsDisposed);
        }

        static void WithView(Action<View3D> action)
        {
            using (MainForm main = MainFormTests.Open("oxygen.xml", Oxygen))
            {
                View3D view3D = Open(main);
                try
                {
                    action(view3D);
                }
                finally
                {
                    // Closing in finally matters because Open takes the first View3D in OpenForms,
                    // and a view left open by a failed test would be picked up by the next one.
                    Close(main, view3D);
                }
            }
        }

        static T On<T>(View3D view3D, Func<T> f)
        {
            // Invoke runs f on the thread that created the view and blocks until f returns. The
            // result comes back as object and is cast to T.
            return (T)view3D.Invoke(f);
        }

        static void On(View3D view3D, Action a)
        {
            view3D.Invoke(a);
        }

        static object Field(View3D view3D, string name)
        {
            // GetField gives null for a name it cannot find, so renaming a field in View3D makes
            // this line throw.
            return typeof(View3D).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view3D);
        }

        static T Find<T>(View3D view3D, string name) where T : Control
        {
            // The search includes nested controls, and Single requires exactly one control with
            // that name.
            return (T)view3D.Controls.Find(name, true).Single();
        }

        static ToolStripItem Menu(View3D view3D, string menu, string item)
        {
            return ((ToolStripMenuItem)view3D.MainMenuStrip.Items[menu]).DropDownItems[item];
        }

        /// <summary>
        /// Raises a mouse event on a control as its window would, through its protected OnX method.
        /// </summary>
        static void Mouse(Control control, string method, MouseButtons button, int x, int y, int delta = 0)
        {
            // OnMouseMove and OnMouseWheel are protected, so they are reached by reflection. The
            // event is raised with a click count of 0.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(button, 0, x, y, delta) });
        }

        [Fact]
        public void RenderModeHighQualityAndAtomSizesCarryOverToTheNextView()
        {
            WithView(view3D => On(view3D, () =>
            {
                ComboBox modes = Find<ComboBox>(view3D, "techniqueComboBox");
                // The two techniques come in this order, so index 1 selects "Reflective".
                Assert.Equal(new object[] { "Plain", "Reflective" }, modes.Items.Cast<object>().ToArray());
                modes.SelectedIndex = 1;
                Find<CheckBox>(view3D, "checkBoxHq").Checked = false;
                Find<NumericUpDown>(view3D, "atomSizeUpDown").Value = 80;
                Find<NumericUpDown>(view3D, "bondSizeUpDown").Value = 60;
            }));
            WithView(view3D => On(view3D, () =>
            {
                // The second view is opened from a new MainForm and still shows the values set in
                // the first, so these settings outlive both forms.
                Assert.Equal("Reflective", Find<ComboBox>(view3D, "techniqueComboBox").SelectedItem);
                Assert.False(Find<CheckBox>(view3D, "checkBoxHq").Checked);
                Assert.Equal(80, Find<NumericUpDown>(view3D, "atomSizeUpDown").Value);
                Assert.Equal(60, Find<NumericUpDown>(view3D, "bondSizeUpDown").Value);
            }));
        }

        [Fact]
        public void HoverShowsTheElementUnderTheMouse()
        {
            WithView(view3D =>
            {
                // The move is repeated until a frame has seen it, since the pointer's own position
                // reaches the panel once it shows.
                Panel panel = Find<Panel>(view3D, "panel1");
                // hovers sends one move and reports whether the view now has a hovered atom.
                // WaitFor repeats it until a frame has picked the move up.
                Func<int, int, bool> hovers = (x, y) => On(view3D, () =>
                {
                    Mouse(panel, "OnMouseMove", MouseButtons.None, x, y);
                    return Field(view3D, "lastHoveredAtom") != null;
                });
                // The single oxygen atom is hovered at the centre of the panel.
                Assert.True(WaitFor(() => hovers(panel.ClientSize.Width / 2, panel.ClientSize.Height / 2)));
                // The message gives the symbol and name, then the atomic number and the mass,
                // electronegativity and radius, each to three decimal places.
                Assert.Equal("O (Oxygen)\nAtomic Number: 8\nAtomic Mass: 15.999\nElectronegativity: 3.440\nAtomic Radius: 66.000",
                    On(view3D, () => Field(view3D, "currentHoverMsg")));
                // The point (1, 1) misses the atom, so the hover clears once a frame has seen that
                // move.
                Assert.True(WaitFor(() => !hovers(1, 1)));
            });
        }

        [Fact]
        public void DragRotatesAndWheelZoomsTheCamera()
        {
            WithView(view3D => On(view3D, () =>
            {
                Panel panel = Find<Panel>(view3D, "panel1");
                // The first move, with no button, sets the start point. The left-button move 100
                // pixels to the right then gives exactly RotationY(1.0), so 100 pixels turn the
                // camera by 1 radian here.
                Mouse(panel, "OnMouseMove", MouseButtons.None, 100, 100);
                Mouse(panel, "OnMouseMove", MouseButtons.Left, 200, 100);
                // The matrices are compared as structs, field by field, so all 16 floats must
                // match exactly.
                Assert.Equal(Matrix.RotationY(1.0f), Field(view3D, "camMatrix"));

                Mouse(view3D, "OnMouseWheel", MouseButtons.None, 0, 0, 120);
                // A wheel delta of 120 gives r = 500 × e^0.12 ≈ 563.748.
                Assert.Equal(500 * Math.Exp(0.12), (float)Field(view3D, "r"), 3);
            }));
        }

        [Fact]
        public void SizeChoiceSizesThePanelAndTheViewport()
        {
            WithView(view3D => On(view3D, () =>
            {
                Find<ComboBox>(view3D, "sizeComboBox").SelectedItem = "320x240";
                Assert.Equal(new System.Drawing.Size(320, 240), Find<Panel>(view3D, "panel1").Size);
                Viewport viewport = ((Device)Field(view3D, "device")).Viewport;
                // The viewport is 2 pixels smaller than the panel in each direction: 320x240 gives
                // 318x238.
                Assert.Equal(318, viewport.Width);
                Assert.Equal(238, viewport.Height);
            }));
        }

        [Fact]
        public void RenderWritesTheSequenceAtTheChosenFrameRate()
        {
            string file = Path.Combine(Path.GetTempPath(), "sequence.avi");
            // The file is deleted first, so File.Exists below only becomes true once this render
            // has written it.
            File.Delete(file);
            WithView(view3D =>
            {
                On(view3D, () =>
                {
                    Find<NumericUpDown>(view3D, "sequenceLengthInput").Value = 1;
                    Find<NumericUpDown>(view3D, "sequenceFpsInput").Value = 10;
                });
                // BeginInvoke is used instead of Invoke because the click opens the save dialog on
                // the view's thread, and waiting for the click to finish would wait for the dialog
                // to close.
                view3D.BeginInvoke((Action)(() => Find<Button>(view3D, "renderButton").PerformClick()));
                // The save dialog is Mono's own form: its file name box and its Save button.
                FileDialog dialog = (FileDialog)Field(view3D, "sequenceSaveFileDialog");
                // part reads the dialog's private fields by name to reach the controls inside it.
                Func<string, object> part = name => typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                Button save = (Button)part("openSaveButton");
                // Once the Save button is visible, the dialog is open.
                Assert.True(WaitFor(() => On(view3D, () => save.Visible)));
                On(view3D, () =>
                {
                    ((ComboBox)part("fileNameComboBox")).Text = file;
                    save.PerformClick();
                });
                // The view being enabled again while the file exists marks the end of rendering.
                Assert.True(WaitFor(() => On(view3D, () => view3D.Enabled && File.Exists(file))));
            });
            byte[] data = File.ReadAllBytes(file);
            File.Delete(file);
            // A 1-second sequence at 10 frames per second gives 10 frames of 1,000,000 / 10 =
            // 100000 microseconds each.
            Assert.Equal(100000, BitConverter.ToInt32(data, 32)); // microseconds per frame
            Assert.Equal(10, BitConverter.ToInt32(data, 48)); // frames
            Assert.Equal(10, BitConverter.ToInt32(data, 132)); // rate
        }

        [Fact]
        public void PreviewTurnsTheCameraAndEnablesTheFormAgain()
        {
            WithView(view3D => On(view3D, () =>
            {
                Find<NumericUpDown>(view3D, "sequenceLengthInput").Value = 1;
                Find<NumericUpDown>(view3D, "sequenceFpsInput").Value = 10;
                // A value of 0.25 over one second gives 0.25 × 2π = π/2, the quarter turn about Y
                // checked below.
                Find<NumericUpDown>(view3D, "sequenceRpsXInput").Value = 0.25m;
                Find<Button>(view3D, "previewButton").PerformClick();
                // The whole test runs inside one Invoke, so the preview has already finished when
                // the click returns, and the form is enabled again by then.
                Assert.True(view3D.Enabled);
                Matrix quarter = Matrix.RotationY((float)Math.PI / 2), camera = (Matrix)Field(view3D, "camMatrix");
                // Only the cosine and sine entries of the rotation are compared, each to four
                // decimal places.
                Assert.Equal(quarter.M11, camera.M11, 4);
                Assert.Equal(quarter.M13, camera.M13, 4);
                Assert.Equal(quarter.M31, camera.M31, 4);
                Assert.Equal(quarter.M33, camera.M33, 4);
            }));
        }
    }
}
