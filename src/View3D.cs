/*
 * Shows a Formula as an interactive 3D molecule in a Direct3D window that runs on its own STA
 * thread. Atoms are drawn as scaled spheres, and bonds and optional distance constraints as
 * stretched cylinders; the window can also save stills, copy to the clipboard or render rotating
 * sequences to AVI. Create starts Run, which shows the form, converts the 2D formula into atoms,
 * bonds and constraints in Setup, creates the device and effect, and then loops stepping the
 * solver and calling Frame until the form is hidden. Frame and renderSequence share the camera
 * matrix, orbit radius, size spinners, meshes and effect handles. Meshes and cube textures are
 * released in LostDeviceRs and rebuilt in ResetDeviceRs, so CreateDevice must run before any frame
 * and DestroyDevice after the loop.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Font = Microsoft.DirectX.Direct3D.Font;
using Point = System.Drawing.Point;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Program
{
    /// <summary>
    /// A form whose panel1 hosts the Direct3D device. The constructor is private, so instances come
    /// only from Run, which Create starts on a new thread.
    /// </summary>
    class View3D : Form
    {
        /// <summary>
        /// Created on panel1 by CreateDevice and disposed and nulled by DestroyDevice. Frame and
        /// the save handler test it for null before using it.
        /// </summary>
        Device device = null;
        /// <summary>
        /// Kept as a field so runDeviceSetup can clone it for editing and fall back to it when a
        /// reset with the edited copy fails.
        /// </summary>
        PresentParameters presentParams = null;
        /// <summary>
        /// 20-pixel font, used for the log overlay and for the body lines of the hover text.
        /// </summary>
        Font font = null;
        /// <summary>
        /// 30-pixel font, used only for the first line of the hover text.
        /// </summary>
        Font fontInfo = null;
        /// <summary>
        /// sphereMesh and sphereMeshH are loaded from embedded resources, and use_hq_meshes chooses
        /// which one is drawn. cylinderMesh is built as radius 1 and length 2 along z, centred on
        /// the origin, so a world matrix whose z row is half a bond vector stretches it from one
        /// atom to the other.
        /// </summary>
        Mesh sphereMesh;
        Mesh sphereMeshH;
        Mesh cylinderMesh;

        /// <summary>
        /// Field of view as a fraction of pi: 0.4 gives 0.4 * pi, about 72 degrees, in
        /// PerspectiveFovLH.
        /// </summary>
        float zoom = 0.4f;
        /// <summary>
        /// The 3D model that Setup fills, Run's loop solves each iteration, and Frame and
        /// renderSequence draw.
        /// </summary>
        Formula3D formula = new Formula3D();
        /// <summary>
        /// Orientation of the orbit camera. Row 3 (M31..M33) is the viewing direction and row 2 the
        /// up vector. Drags and sequence frames only premultiply rotations onto it, so its
        /// translation row stays zero as it was in Identity.
        /// </summary>
        Matrix camMatrix = Matrix.Identity;
        /// <summary>
        /// Updated on every mouse move over the panel. It serves both as the start of the next drag
        /// delta and as the screen point for hover picking and for placing the hover text.
        /// </summary>
        System.Drawing.Point lastMousePos = System.Drawing.Point.Empty;
        /// <summary>
        /// Orbit distance. The eye sits r units from the origin, opposite the viewing direction.
        /// The mouse wheel scales it exponentially.
        /// </summary>
        float r = 500;
        float clipNear = 10;
        float clipFar = 10000;
        /// <summary>
        /// Chooses sphereMeshH over sphereMesh when drawing atoms. It mirrors checkBoxHq.
        /// </summary>
        bool use_hq_meshes = false;
        /// <summary>
        /// The image last handed to the clipboard. It is disposed when the next copy replaces it.
        /// </summary>
        System.Drawing.Image clipboardImage;
        Effect effect;
        /// <summary>
        /// These statics outlive a window. Each value-changed handler writes its control back here,
        /// and the next View3D starts with the last choices.
        /// </summary>
        static decimal defAtomSize = 90;
        static decimal defBondSize = 70;
        static int defSelectedTechnique = 0;
        static bool defUseHqMesh = true;

        /// <summary>
        /// Parameter handles looked up by name in CreateDevice, so the shader resource must declare
        /// matWorld, matView, matProjection, vColor, vViewPosition and fTime.
        /// </summary>
        EffectHandle ehWorld;
        EffectHandle ehView;
        EffectHandle ehProjection;
        EffectHandle ehColor;
        EffectHandle ehViewPosition;
        EffectHandle ehTime;

        /// <summary>
        /// Cube textures loaded in ResetDeviceRs and bound to the effect as texEnvironment and
        /// texCubemap.
        /// </summary>
        CubeTexture textureEnvironment;
        CubeTexture textureMat;

        /// <summary>
        /// Index passed to effect.GetTechnique each frame. It matches the combo box index because
        /// CreateDevice lists the techniques in index order.
        /// </summary>
        int technique = 0;
        /// <summary>
        /// Clear colour for each frame. The background colour menu item can change it.
        /// </summary>
        System.Drawing.Color bgcolor = System.Drawing.Color.FromArgb(160, 160, 160);

        private System.ComponentModel.IContainer components;

        private Panel panel1;
        private NumericUpDown atomSizeUpDown;
        private ComboBox techniqueComboBox;
        private CheckBox checkBoxHq;
        private Label label1;
        private CheckBox solveCheckBox;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private SaveFileDialog exportSaveFileDialog;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem constraintsToolStripMenuItem;
        private ToolStripMenuItem loggingToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem hintergrundfarbeToolStripMenuItem;
        private ColorDialog colorDialog1;
        /// <summary>
        /// Hover text for the atom under the cursor. It is rebuilt only when the hovered atom
        /// changes, and it is revealed one character per frame.
        /// </summary>
        string currentHoverMsg = "";
        /// <summary>
        /// Number of leading characters of currentHoverMsg currently shown.
        /// </summary>
        int currentHoverMsgPartLength;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private Label label3;
        private NumericUpDown bondSizeUpDown;
        private NumericUpDown sequenceFpsInput;
        private Label label6;
        private NumericUpDown sequenceLengthInput;
        private Label label5;
        private NumericUpDown sequenceRpsXInput;
        private Label label4;
        private Button renderButton;
        private NumericUpDown sequenceRpsYInput;
        private Label label7;
        private SaveFileDialog sequenceSaveFileDialog;
        private Button previewButton;
        private ComboBox sizeComboBox;
        private Label label8;
        private GroupBox groupBox1;
        /// <summary>
        /// Compared with each frame's pick. The hover text is rebuilt, and its typing restarted,
        /// only when a different atom comes under the cursor; moving off all atoms leaves the old
        /// text for the fade-out.
        /// </summary>
        private Atom3D lastHoveredAtom;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabel4;
        private ToolStripStatusLabel toolStripStatusLabel;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private ToolStripStatusLabel toolStripStatusLabel2;
        /// <summary>
        /// Opacity of the hover text. It is set to 1 each frame an atom is hovered and lowered by
        /// 0.2 after each drawn frame, so the text fades out within about five frames once the
        /// cursor leaves.
        /// </summary>
        private float hoverMsgAlpha = 0;
        private Label label2;
        /// <summary>
        /// Source of AddAtom's random starting offsets.
        /// </summary>
        public Random rand = new Random();

        /// <summary>
        /// Loads both sphere meshes and builds the cylinder on the current device, then loads the
        /// two cube textures and binds them to the effect. A texture load failure is reported
        /// through Core.ErrorDialog, and binding still runs with whatever the texture fields hold.
        /// It runs once at the end of CreateDevice and again from ResetDevice.
        /// </summary>
        private void ResetDeviceRs()
        {
            sphereMesh = Mesh.FromStream(new MemoryStream(Properties.Resources.sphere), 0, device);
            sphereMeshH = Mesh.FromStream(new MemoryStream(Properties.Resources.sphere_h), 0, device);
            // Mesh.Cylinder arguments: radius 1 at both ends, length 2, 10 slices around and 8
            // stacks along the axis.
            cylinderMesh = Mesh.Cylinder(device, 1, 1, 2, 10, 8);
            try
            {
                textureEnvironment = TextureLoader.FromCubeStream(device, new MemoryStream(Properties.Resources.envmap));
                textureMat = TextureLoader.FromCubeStream(device, new MemoryStream(Properties.Resources.map));
            }
            catch (Exception ex)
            {
                Core.ErrorDialog(ex);
            }
            effect.SetValue("texEnvironment", textureEnvironment);
            effect.SetValue("texCubemap", textureMat);
        }

        /// <summary>
        /// Disposes and nulls every mesh and texture that ResetDeviceRs creates. The null checks
        /// let it run before anything is loaded or more than once. While the meshes are null, Frame
        /// draws no geometry.
        /// </summary>
        private void LostDeviceRs()
        {
            if (sphereMesh != null)
            {
                sphereMesh.Dispose();
                sphereMesh = null;
            }
            if(sphereMeshH != null)
            {
                sphereMeshH.Dispose();
                sphereMeshH = null;
            }
            if(cylinderMesh != null)
            {
                cylinderMesh.Dispose();
                cylinderMesh = null;
            }
            if(textureEnvironment != null)
            {
                textureEnvironment.Dispose();
                textureEnvironment = null;
            }
            if(textureMat != null)
            {
                textureMat.Dispose();
                textureMat = null;
            }
        }

        /// <summary>
        /// DeviceReset handler. It lets the effect and both fonts rebuild their device state, then
        /// recreates meshes and textures through ResetDeviceRs.
        /// </summary>
        void ResetDevice(object sender, EventArgs args)
        {
            Console.WriteLine("reset device begin");
            if (sphereMesh != null)
            {
                font.OnResetDevice();
            }
            if (effect != null)
            {
                effect.OnResetDevice();
            }
            if (font != null)
            {
                font.OnResetDevice();
            }
            if (fontInfo != null)
            {
                fontInfo.OnResetDevice();
            }
            ResetDeviceRs();
            Console.WriteLine("reset device end");
        }
        /// <summary>
        /// DeviceLost handler. It releases font and effect device state and frees the meshes and
        /// textures, the counterpart of ResetDevice.
        /// </summary>
        void LostDevice(object sender, EventArgs args)
        {
            Console.WriteLine("lost device begin");
            //Clean up anything that needs to be released...
            if (font != null)
            {
                font.OnLostDevice();
            }
            if (fontInfo != null)
            {
                fontInfo.OnLostDevice();
            }
            if (effect != null)
            {
                effect.OnLostDevice();
            }
            LostDeviceRs();
            Console.WriteLine("lost device end");
        }

        /// <summary>
        /// Creates the device on panel1 and loads the shader effect. It fills techniqueComboBox
        /// from the effect, looks up parameter handles, hooks the lost and reset handlers, and
        /// loads meshes and textures. The first attempt uses hardware vertex processing with
        /// multisampling and a discard swap. If that throws, it retries with software vertex
        /// processing, no multisampling and a copy swap. An exception from the retry propagates to
        /// Run's catch.
        /// </summary>
        private void CreateDevice()
        {
            presentParams = new PresentParameters();
            presentParams.Windowed = true;
            presentParams.SwapEffect = SwapEffect.Discard;
            
            presentParams.EnableAutoDepthStencil = true;
            presentParams.AutoDepthStencilFormat = DepthFormat.D16;
             
            // Multisampling is requested with the NonMaskable type at quality level 2. The
            // fallback path clears both settings.
            presentParams.MultiSample = MultiSampleType.NonMaskable;
            presentParams.MultiSampleQuality = 2;
            
            try
            {
                device = new Device(0, DeviceType.Hardware, panel1, CreateFlags.HardwareVertexProcessing, presentParams);
            }
            catch (Exception)
            {
                presentParams.MultiSample = MultiSampleType.None;
                presentParams.MultiSampleQuality = 0;
                presentParams.SwapEffect = SwapEffect.Copy;
                device = new Device(0, DeviceType.Hardware, panel1, CreateFlags.SoftwareVertexProcessing, presentParams);
            }
            if (device != null)
            {
                // Both fonts are Arial, 20 and 30 pixels high, created on this device. ResetDevice
                // and LostDevice keep their device state in step.
                font = new Font(device, 20, 0, FontWeight.Regular, 1, false, CharacterSet.Default, Precision.ScreenOutline, FontQuality.ClearTypeNatural, PitchAndFamily.DefaultPitch, "Arial");
                fontInfo = new Font(device, 30, 0, FontWeight.Regular, 1, false, CharacterSet.Default, Precision.ScreenOutline, FontQuality.ClearTypeNatural, PitchAndFamily.DefaultPitch, "Arial");
                // Receives the compiler messages from Effect.FromString. They are logged after the
                // try, whether or not creation succeeded, and shown in a box only on failure.
                string errors = "";
                try
                {
                    effect = Microsoft.DirectX.Direct3D.Effect.FromString(device, Properties.Resources.shader, null,null, ShaderFlags.None,null,out errors);

                    techniqueComboBox.Items.Clear();
                    int i = 0;
                    EffectHandle eh;
                    // Walks the techniques by index until GetTechnique returns null. Each one is
                    // listed under its "label" annotation if it has one, otherwise under its name,
                    // so list position i is technique i.
                    do
                    {
                        eh = effect.GetTechnique(i);
                        if (eh != null)
                        {
                            TechniqueDescription td = effect.GetTechniqueDescription(eh);
                            EffectHandle ann = effect.GetAnnotation(eh, "label");
                            if (ann == null)
                            {
                                techniqueComboBox.Items.Add(td.Name);
                            }
                            else
                            {
                                techniqueComboBox.Items.Add(effect.GetValueString(ann));
                            }
                        }

                        i++;
                    }
                    while (eh != null);

                    if(techniqueComboBox.Items.Count > 0)
                    {
                        // Restores the last chosen technique from the static default. Setting
                        // SelectedItem raises SelectedIndexChanged, and that handler sets
                        // technique.
                        techniqueComboBox.SelectedItem = techniqueComboBox.Items[defSelectedTechnique];
                    }
                    else
                    {
                        techniqueComboBox.SelectedItem = null;
                    }

                    // A missing parameter only shows an error box. Creation continues with a null
                    // handle for it.
                    ehWorld = effect.GetParameter(null, "matWorld");
                    ehView = effect.GetParameter(null, "matView");
                    ehProjection = effect.GetParameter(null, "matProjection");
                    ehColor = effect.GetParameter(null, "vColor");
                    ehViewPosition = effect.GetParameter(null, "vViewPosition");
                    ehTime = effect.GetParameter(null, "fTime");

                    if (ehWorld == null) Core.ErrorBox("effect parameter matWorld not found");
                    if (ehView == null) Core.ErrorBox("effect parameter matView not found");
                    if (ehProjection == null) Core.ErrorBox("effect parameter matProjection not found");
                    if (ehColor == null) Core.ErrorBox("effect parameter vColor not found");
                    if (ehViewPosition == null) Core.ErrorBox("effect parameter vViewPosition not found");
                    if (ehTime == null) Core.ErrorBox("effect parameter fTime not found");
                }
                catch (Exception ex)
                {
                    Core.ErrorDialog(ex);
                    if (errors != "")
                    {
                        MessageBox.Show(errors);
                    }
                }
                Core.LogLine(errors);
                // The handlers are registered only after the effect and fonts exist, because both
                // handlers act on them.
                device.DeviceReset += new EventHandler(ResetDevice);
                device.DeviceLost += new EventHandler(LostDevice);

                // First load of meshes and textures for the new device.
                ResetDeviceRs();
            }
        }
        /// <summary>
        /// Disposes the effect, both fonts, the meshes and textures, and finally the device,
        /// leaving device null. Run calls it after its loop and ignores any exception it throws.
        /// </summary>
        private void DestroyDevice()
        {
            if (effect != null)
            {
                effect.Dispose();
                effect = null;
            }
            font.Dispose();
            fontInfo.Dispose();
            LostDeviceRs();
            device.Dispose();
            device = null;
        }

        /// <summary>
        /// Tick count at the previous Present. It stays 0 until the first frame, so that frame's
        /// time is the whole tick count.
        /// </summary>
        long lasttime = 0;
        long total_frames = 0;
        /// <summary>
        /// Draws one interactive frame. It measures the frame time, sets time, view and projection
        /// on the effect, and picks the atom under the mouse. It then draws atoms, bonds and
        /// optional constraints, the optional log overlay and the hover text, and presents. Nothing
        /// happens while the device or the font is null.
        /// </summary>
        private void Frame()
        {
            if (device != null && font != null)
            {
                long ticks = DateTime.Now.Ticks;
                long dticks = ticks - lasttime;
                double ticks_per_s = TimeSpan.TicksPerSecond;
                // DateTime ticks are 100 ns, so 400000 ticks between frames gives 0.04 s, shown in
                // the overlay as 25 fps.
                double frametimeS = dticks / ticks_per_s;

                // Both spinners are percentages. With the defaults 90 and 70, atomSizePreFe is 0.9
                // and bondSize is 0.7 * 0.9 = 0.63, so bond thickness also follows the atom-size
                // spinner.
                float atomSizePreFe = (float)atomSizeUpDown.Value * 0.01f;
                // The bond factor already includes the atom-size factor, so setting either spinner
                // to 0 makes bondSize 0 and skips bonds.
                float bondSize = (float)bondSizeUpDown.Value * 0.01f * atomSizePreFe;

                

                // Applies the technique chosen in the combo box before any Begin call this frame.
                this.effect.Technique = effect.GetTechnique(technique);

                // The eye is the camera's viewing direction scaled by -r, looking at the origin.
                // With an identity camMatrix and r = 500, it sits at (0, 0, -500) with up (0, 1,
                // 0).
                Matrix mView = Matrix.LookAtLH(
                    new Vector3(camMatrix.M41 - camMatrix.M31 * r, camMatrix.M42 - camMatrix.M32 * r, camMatrix.M43 - camMatrix.M33 * r),
                    new Vector3(0, 0, 0),
                    new Vector3(camMatrix.M21, camMatrix.M22, camMatrix.M23));
                // Aspect ratio comes from the current viewport, so the image keeps its proportions
                // when panel1 is resized.
                Matrix mProjection = Matrix.PerspectiveFovLH((float)Math.PI * zoom, (float)device.Viewport.Width / device.Viewport.Height, clipNear, clipFar);
                Vector3 camPos = new Vector3(camMatrix.M41 - camMatrix.M31 * r, camMatrix.M42 - camMatrix.M32 * r, camMatrix.M43 - camMatrix.M33 * r);

                if (effect != null)
                {
                    // 160000000 ticks is 16 seconds, so fTime counts from 0 towards 16 and wraps,
                    // rather than growing with the wall clock.
                    effect.SetValue(ehTime, (float)((ticks % (160000000)) * 0.0000001));
                    effect.SetValue(ehView, mView);
                    effect.SetValue(ehProjection, mProjection);
                    Vector4 camPos4 = new Vector4(camMatrix.M41 - camMatrix.M31 * r, camMatrix.M42 - camMatrix.M32 * r, camMatrix.M43 - camMatrix.M33 * r, 1.0f);
                    effect.SetValue(ehViewPosition, camPos4);
                }


                // Picking keeps the hit whose centre is nearest the eye. The starting distance of
                // 1e9 means the first hit always replaces it.
                Atom3D mouse_over_atom = null;
                float mouse_over_atom_distance = 1e9f;

                {
                    // Unprojecting the mouse position at depth 1 gives the far-plane point under
                    // the cursor. The ray runs from camPos towards that point, with an identity
                    // world matrix because atom positions are already in world space.
                    Vector3 farPoint = Vector3.Unproject(new Vector3(lastMousePos.X, lastMousePos.Y, 1), device.Viewport, mProjection, mView, Matrix.Identity);

                    foreach (Atom3D atom in formula.Atoms)
                    {
                        // The probe radius is scaled by the same atom-size factor as the drawn
                        // sphere, so the pick region follows the size spinner.
                        if (Geometry.SphereBoundProbe(atom.P, (float)atom.E.Radius * atomSizePreFe, camPos, farPoint - camPos))
                        {
                            float d = (atom.P - camPos).Length();
                            if (d < mouse_over_atom_distance)
                            {
                                mouse_over_atom = atom;
                                mouse_over_atom_distance = d;
                            }
                        }
                    }
                }

                // Only a change of hovered atom rebuilds the text. When the cursor leaves all
                // atoms, lastHoveredAtom becomes null but the old text stays for the fade.
                if (mouse_over_atom != lastHoveredAtom)
                {
                    lastHoveredAtom = mouse_over_atom;
                    if (mouse_over_atom!=null)
                    {
                        Element e = mouse_over_atom.E;
                        // Everything before the first newline becomes the large header in fontInfo
                        // and the rest is drawn in font. F03 formats to three decimals, so a mass
                        // of 12.011 shows as 12.011.
                        currentHoverMsg = e.Abbreviation + " ("+e.Name+ ")\nAtomic Number: " + e.Protons + "\nAtomic Mass: " + e.Mass.ToString("F03") + "\nElectronegativity: " + e.EN.ToString("F03") + "\nAtomic Radius: " + e.Radius.ToString("F03");
                        currentHoverMsgPartLength = 0;
                    }
                }

                // draw
                {
                    // The light direction is the camera's viewing direction, so the lighting
                    // follows the camera as it orbits.
                    Vector3 lightDir = new Vector3(camMatrix.M31, camMatrix.M32, camMatrix.M33);
                    lightDir.Normalize();
                    device.Lights[1].Direction = lightDir;
                    // Clears colour to bgcolor and depth to 1, the far end of the depth range.
                    device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, bgcolor, 1, 0);
                    device.BeginScene();
                    {
                        Matrix mWorldStep = Matrix.Identity;
                        // Geometry is drawn only while all three meshes and the effect exist.
                        // Between LostDeviceRs and ResetDeviceRs this fails, and only the console
                        // message is written.
                        if (sphereMesh != null && sphereMeshH != null && cylinderMesh != null && effect != null)
                        {
                            foreach (Atom3D atom in formula.Atoms)
                            {
                                // mWorldStep starts as Identity each frame. The atom loop writes
                                // only the translation and the diagonal, relying on the
                                // off-diagonal entries still being zero, so atoms must be drawn
                                // before the bond and constraint loops overwrite them. A radius of
                                // 0.7 with factor 0.9 gives scale 0.63.
                                mWorldStep.M41 = atom.P.X;
                                mWorldStep.M42 = atom.P.Y;
                                mWorldStep.M43 = atom.P.Z;

                                float scale = (float)atom.E.Radius * atomSizePreFe;
                                mWorldStep.M11 = scale;
                                mWorldStep.M22 = scale;
                                mWorldStep.M33 = scale;

                                effect.SetValue(ehWorld, mWorldStep);
                                effect.SetValue(ehColor, ColorValue.FromColor(atom.E.Color));
                                // Every atom gets pass 0. Only the hovered atom also gets pass 1
                                // of the same technique, drawn over the same sphere before End.
                                effect.Begin(0);

                                effect.BeginPass(0);
                                if (use_hq_meshes)
                                {
                                    sphereMeshH.DrawSubset(0);
                                }
                                else
                                {
                                    sphereMesh.DrawSubset(0);
                                }
                                effect.EndPass();

                                if (atom == mouse_over_atom)
                                {
                                    effect.BeginPass(1);
                                    if (use_hq_meshes)
                                    {
                                        sphereMeshH.DrawSubset(0);
                                    }
                                    else
                                    {
                                        sphereMesh.DrawSubset(0);
                                    }
                                    effect.EndPass();
                                }

                                effect.End();
                            }

                            // draw connections
                            if (bondSize > 0)
                            {
                                // Bonds are skipped entirely when bondSize is 0.
                                foreach (Connection3D con in formula.Connections)
                                {
                                    // z runs from atom A to the midpoint, half the bond. y and x
                                    // are built perpendicular to z by cross products with the
                                    // world z axis, so after normalising they form the cylinder's
                                    // cross-section axes.
                                    Vector3 mid = (con.A.P + con.B.P) * 0.5f;
                                    Vector3 z = mid - con.A.P;
                                    Vector3 y = Vector3.Cross(z, new Vector3(0f, 0f, 1));
                                    Vector3 x = Vector3.Cross(z, y);

                                    y.Normalize();
                                    x.Normalize();

                                    // Bond thickness comes from the smaller atom radius. For
                                    // example, radius 0.7 with bondSize 0.63 gives 0.7 * 0.3333 *
                                    // 0.63, about 0.147.
                                    float s = (float)Math.Min(con.A.E.Radius, con.B.E.Radius) * 0.3333f * bondSize;
                                    // Scaling x and y by s turns the cylinder's unit radius into
                                    // s, while z keeps its length.
                                    y *= s;
                                    x *= s;

                                    // The world matrix rows are the cylinder's local x, y and z
                                    // axes, followed by its position. z is left unnormalised at
                                    // half the bond length, so the length-2 cylinder centred on
                                    // the midpoint reaches exactly from A to B.
                                    mWorldStep.M11 = y.X;
                                    mWorldStep.M12 = y.Y;
                                    mWorldStep.M13 = y.Z;

                                    mWorldStep.M21 = x.X;
                                    mWorldStep.M22 = x.Y;
                                    mWorldStep.M23 = x.Z;

                                    mWorldStep.M31 = z.X;
                                    mWorldStep.M32 = z.Y;
                                    mWorldStep.M33 = z.Z;

                                    mWorldStep.M41 = mid.X;
                                    mWorldStep.M42 = mid.Y;
                                    mWorldStep.M43 = mid.Z;
                                
                                    effect.SetValue(ehWorld, mWorldStep);
                                    // Every bond is drawn in the same grey, whatever the elements.
                                    effect.SetValue(ehColor, ColorValue.FromColor(System.Drawing.Color.Gray));

                                    effect.Begin(0);
                                    effect.BeginPass(0);
                                    cylinderMesh.DrawSubset(0);
                                    effect.EndPass();
                                    effect.End();
                                }
                            }

                            // draw constraints
                            if (constraintsToolStripMenuItem.Checked)
                            {
                                // Constraints are drawn in white, set once because nothing in the
                                // loop changes the colour. x and y stay unit length, so each
                                // constraint cylinder has radius 1.
                                effect.SetValue(ehColor, ColorValue.FromColor(Color.White));
                                foreach (Constraint3D con in formula.Constraints)
                                {
                                    // z is normalised and scaled to half of con.Distance. The
                                    // cylinder is therefore as long as the target distance and
                                    // centred between the atoms, so its ends show where the atoms
                                    // would sit if the constraint were met along the current
                                    // direction.
                                    Vector3 mid = (con.A.P + con.B.P) * 0.5f;
                                    Vector3 z = mid - con.A.P;
                                    Vector3 y = Vector3.Cross(z, new Vector3(0f, 0f, 1));
                                    Vector3 x = Vector3.Cross(z, y);
                                    y.Normalize();
                                    x.Normalize();
                                    z.Normalize();

                                    z *= con.Distance * 0.5f;

                                    mWorldStep.M11 = y.X;
                                    mWorldStep.M12 = y.Y;
                                    mWorldStep.M13 = y.Z;

                                    mWorldStep.M21 = x.X;
                                    mWorldStep.M22 = x.Y;
                                    mWorldStep.M23 = x.Z;

                                    mWorldStep.M31 = z.X;
                                    mWorldStep.M32 = z.Y;
                                    mWorldStep.M33 = z.Z;

                                    mWorldStep.M41 = mid.X;
                                    mWorldStep.M42 = mid.Y;
                                    mWorldStep.M43 = mid.Z;

                                    effect.SetValue(ehWorld, mWorldStep);

                                    effect.Begin(0);
                                    effect.BeginPass(0);
                                    cylinderMesh.DrawSubset(0);
                                    effect.EndPass();
                                    effect.End();
                                }
                            }
                        }
                        else
                        {
                            // Written on each frame where a mesh or the effect is missing.
                            Console.WriteLine("Sphere mesh is null");
                        }

                        // The overlay shows frame time and fps in the top-left corner. Lines then
                        // start at y = 45 and advance 20 pixels: one per constraint, a blank gap,
                        // then one per atom with its position and colour.
                        if (loggingToolStripMenuItem.Checked)
                        {
                            font.DrawText(null, "frametime:" + frametimeS.ToString("F04") + "s fps:" + (1 / frametimeS).ToString("F01"), new Point(5, 5), System.Drawing.Color.FromArgb(120, 0,0,0));

                            int textPosition = 5 + 40;
                            
                            foreach (Constraint3D con in formula.Constraints)
                            {
                                font.DrawText(null, "constraint " + con.A.E.Abbreviation + "-" + con.B.E.Abbreviation + " " + con.Distance, new Point(5, textPosition), System.Drawing.Color.FromArgb(120, 255, 255, 255));
                                textPosition += 20;
                            }

                            textPosition += 20;

                            foreach (Atom3D atom in formula.Atoms)
                            {
                                font.DrawText(null, "atom " + atom.E.Abbreviation + " at (" + atom.P.X + " " + atom.P.Y + " " + atom.P.Z + ") color (" + atom.E.Color.R + " " + atom.E.Color.G + " " + atom.E.Color.B + ")", new Point(5, textPosition), System.Drawing.Color.FromArgb(120, 255, 255, 255));
                                textPosition += 20;
                            }
                        }
                        

                        // draw hover info
                        {
                            // Keeps the text fully opaque for as long as an atom is hovered.
                            if (mouse_over_atom != null)
                            {
                                hoverMsgAlpha = 1.0f;
                            }

                            // Once faded out, the revealed length is reset so the next hover types
                            // the text from its first character.
                            if (hoverMsgAlpha <= 0)
                            {
                                currentHoverMsgPartLength = 0;
                            }

                            {
                                // Drawing continues while any opacity remains, even after the
                                // cursor has left, using the last built text.
                                if (currentHoverMsg != null && hoverMsgAlpha > 0)
                                {
                                    // Reveals one more character per drawn frame. A 60-character
                                    // text is complete after 60 frames, so typing speed depends on
                                    // the frame rate.
                                    if (currentHoverMsg.Length > currentHoverMsgPartLength)
                                    {
                                        currentHoverMsgPartLength++;
                                    }
                                    string part = currentHoverMsg.Substring(0, currentHoverMsgPartLength);

                                    // The text is placed 10 pixels right of and below the cursor.
                                    Point p = lastMousePos;
                                    p.X += 10;
                                    p.Y += 10;
                                    int alpha = (int)(hoverMsgAlpha * 255);

                                    // font header
                                    string font_header;
                                    // Only the part revealed so far is split. Until the typing
                                    // reaches the first newline, the whole partial string is the
                                    // header and no body is drawn.
                                    int index = part.IndexOf('\n');
                                    if (index > -1)
                                    {
                                        font_header = part.Substring(0, index);
                                    }
                                    else
                                    {
                                        font_header = part;
                                    }
                                    // The shadow copies use half the text's opacity, so the
                                    // outline fades together with the text.
                                    int a2 = alpha / 2;

                                    // Four half-opacity black copies at the corners of a 2-pixel
                                    // square, (0,0), (2,0), (2,2) and (0,2), then white text at
                                    // the centre (1,1), give the header a dark outline.
                                    fontInfo.DrawText(null, font_header, p, Color.FromArgb(a2, 0, 0, 0));
                                    p.X += 2;
                                    fontInfo.DrawText(null, font_header, p, Color.FromArgb(a2, 0, 0, 0));
                                    p.Y += 2;
                                    fontInfo.DrawText(null, font_header, p, Color.FromArgb(a2, 0, 0, 0));
                                    p.X -= 2;
                                    fontInfo.DrawText(null, font_header, p, Color.FromArgb(a2, 0, 0, 0));
                                    p.Y -= 1;
                                    p.X += 1;

                                    fontInfo.DrawText(null, font_header, p, Color.FromArgb(alpha, 255, 255, 255));

                                    if (index > -1)
                                    {
                                        // The body is everything after the first newline. It is
                                        // placed below the header by the header font's height and
                                        // outlined the same way in the smaller font.
                                        font_header = part.Substring(index + 1);

                                        p = lastMousePos;
                                        p.X += 10;
                                        p.Y += 10 + fontInfo.Description.Height;

                                        font.DrawText(null, font_header, p, Color.FromArgb(a2, 0, 0, 0));
                                        p.X += 2;
                                        font.DrawText(null, font_header, p, Color.FromArgb(a2, 0, 0, 0));
                                        p.Y += 2;
                                        font.DrawText(null, font_header, p, Color.FromArgb(a2, 0, 0, 0));
                                        p.X -= 2;
                                        font.DrawText(null, font_header, p, Color.FromArgb(a2, 0, 0, 0));
                                        p.Y -= 1;
                                        p.X += 1;

                                        font.DrawText(null, font_header, p, Color.FromArgb(alpha, 255, 255, 255));
                                    }

                                    // Fades by 0.2 per drawn frame. While hovering, the alpha is
                                    // raised back to 1 at the start of each frame.
                                    hoverMsgAlpha -= 0.2f;
                                }
                            }
                        }

                        device.EndScene();

                        

                        device.Present();
                        
                        // Stored after Present, so the next frame time covers the full loop
                        // including the solver step and event processing.
                        lasttime = ticks;

                        total_frames++;
                    }
                }
            }
        }

        /// <summary>
        /// Places a new atom at a random point inside a cube from -20 to 20 on each axis around the
        /// origin and adds it to formula.Atoms. NextDouble's range of 0 to 1 is mapped to -1 to 1
        /// and then scaled by 20.
        /// </summary>
        private Atom3D AddAtom(Element e)
        {
            Atom3D atom = new Atom3D(e, new Vector3((float)rand.NextDouble() * 2f - 1f, (float)rand.NextDouble() * 2f - 1f, (float)rand.NextDouble() * 2f - 1f) * 20f);
            formula.Atoms.Add(atom);
            return atom;
        }

        /// <summary>
        /// Builds the controls and hooks the mouse wheel on the form. It then applies the static
        /// defaults; assigning a control that changes value raises its handler, which writes the
        /// same value back and, for the checkbox, updates use_hq_meshes.
        /// </summary>
        private View3D()
        {
            InitializeComponent();
            this.MouseWheel += new MouseEventHandler(View3D_MouseWheel);
            use_hq_meshes = checkBoxHq.Checked;

            bondSizeUpDown.Value = defBondSize;
            atomSizeUpDown.Value = defAtomSize;
            checkBoxHq.Checked = defUseHqMesh;
        }

        /// <summary>
        /// Rebuilds the 3D model from a 2D formula. Each atom gets a random start plus its 2D
        /// position laid into the x-z plane. Each connection becomes a drawn bond plus a distance
        /// constraint. Each pair of neighbours around a central atom gets an extra constraint that
        /// sets the angle between them.
        /// </summary>
        private void Setup(Formula f)
        {
            
            formula.Atoms.Clear();
            formula.Constraints.Clear();
            formula.Connections.Clear();

            // Maps each 2D atom to its 3D copy. The connection and neighbour lookups throw
            // KeyNotFoundException if they reference an atom missing from f.Atoms.
            Dictionary<Atom, Atom3D> newatoms = new Dictionary<Atom, Atom3D>();
            foreach (Atom a in f.Atoms)
            {
                Atom3D n = AddAtom(Element.Elements[a.Protons]);
                n.P.X += a.Position.X;
                // The 2D y coordinate goes into z, so the flat drawing lies in the x-z plane
                // before the solver moves atoms out of it.
                n.P.Z += a.Position.Y;
                newatoms.Add(a, n);
            }
            foreach (Connection con in f.Connections)
            {
                Atom3D A = newatoms[con.A1];
                Atom3D B = newatoms[con.A2];

                formula.Connections.Add(new Connection3D(A, B));
                // The bond length is the sum of both element radii. Radii 0.7 and 0.3 give a
                // target distance of 1.0.
                formula.Constraints.Add(new Constraint3D(A, B, (float)(Element.Elements[con.A1.Protons].Radius + Element.Elements[con.A2.Protons].Radius)));
            }

            // duplicated atoms in tmp bindlist for tetra constraint solving
            {
                // sin45 is 1 / sqrt(2), about 0.7071, the y and z components of a unit vector at
                // 45 degrees.
                float sin45 = 1f/(float)Math.Sqrt(2);
                foreach (Atom atom in f.Atoms)
                {
                    // Visits each unordered pair of list positions once. A neighbour listed twice
                    // forms pairs with itself, which the a != b test skips, and acnt and bcnt
                    // count how often each neighbour appears.
                    for (int i = 0; i < atom.tmpBoundAtoms.Count; i++)
                    {
                        for (int j = i + 1; j < atom.tmpBoundAtoms.Count; j++)
                        {
                            Atom a = atom.tmpBoundAtoms[i];
                            Atom b = atom.tmpBoundAtoms[j];

                            if (a != b)
                            {
                                int acnt=0;
                                int bcnt=0;
                                for (int l = 0; l < atom.tmpBoundAtoms.Count; l++)
                                {
                                    if (atom.tmpBoundAtoms[l] == a)
                                    {
                                        acnt++;
                                    }
                                }
                                for (int l = 0; l < atom.tmpBoundAtoms.Count; l++)
                                {
                                    if (atom.tmpBoundAtoms[l] == b)
                                    {
                                        bcnt++;
                                    }
                                }

                                Atom3D A = newatoms[a];
                                Atom3D B = newatoms[b];
                                Atom3D m = newatoms[atom];

                                // When both neighbours appear twice, the distance is (ra + rm) +
                                // (rm + rb), which places a, the centre and b on one straight line
                                // at 180 degrees. With all radii 1 the target is 4.
                                if (acnt == 2 && bcnt == 2)
                                {
                                    formula.Constraints.Add(new Constraint3D(A, B, (float)(Element.Elements[atom.Protons].Radius*2 + Element.Elements[b.Protons].Radius+ Element.Elements[a.Protons].Radius)));
                                }
                                else if ((acnt == 1 && bcnt == 2) || (bcnt == 1 && acnt==2))
                                {
                                    // When one neighbour appears twice and the other once, the
                                    // vectors (0, sin45, sin45) and (0, -1, 0) make a 135 degree
                                    // angle. With all radii 1 the difference (0, 1.707, 0.707)
                                    // gives a distance of about 1.848. Which neighbour sits on
                                    // which vector follows a and b, not the counts.
                                    Vector3 pos1 = new Vector3(0.0f, sin45, sin45) * (float)(Element.Elements[a.Protons].Radius + Element.Elements[atom.Protons].Radius);
                                    Vector3 pos2 = new Vector3(0.0f, -1, 0) * (float)(Element.Elements[b.Protons].Radius + Element.Elements[atom.Protons].Radius);
                                    formula.Constraints.Add(new Constraint3D(A, B, (pos1 - pos2).Length()));
                                }
                                else
                                {
                                    // Every other count combination, such as each neighbour
                                    // appearing once, uses vectors whose cosine is -1/3, the
                                    // tetrahedral angle of about 109.47 degrees. With all radii 1
                                    // the difference (0, 1.333, -0.943) gives about 1.633.
                                    Vector3 pos1 = new Vector3(0, 1, 0) * (float)(Element.Elements[a.Protons].Radius + Element.Elements[atom.Protons].Radius);
                                    Vector3 pos2 = new Vector3(0, -0.333333f, 0.94281f) * (float)(Element.Elements[b.Protons].Radius + Element.Elements[atom.Protons].Radius);
                                    formula.Constraints.Add(new Constraint3D(A, B, (pos1 - pos2).Length()));
                                }

                                Core.LogLine("tetra-constraint acnt:" + acnt + " bcnt:" + bcnt);
                                
                            }
                         }
                    }            
                }
            }
        }

        /// <summary>
        /// Thread body. It shows the form, builds the model, creates the device, then loops: one
        /// ApproximationStep with feUpDown's value while solve is checked, one Frame, and
        /// Application.DoEvents to handle input and closing. The loop ends once the form is no
        /// longer visible. Teardown errors are ignored, and any other exception is shown through
        /// Core.ErrorDialog.
        /// </summary>
        static void Run(object o)
        {
            try
            {
                Formula f = (Formula)o;
                View3D form = new View3D();
                form.Show();
                // Setup runs before CreateDevice, so the model exists before the first frame.
                // CreateDevice needs the shown form's panel to create the device on.
                form.Setup(f);
                form.CreateDevice();

                

                while (form.Visible)
                {
                    if (form.solveCheckBox.Checked)
                    {
                        form.formula.ApproximationStep((float)form.feUpDown.Value);
                    }
                    form.Frame();
                    Application.DoEvents();
                }
                try
                {
                    form.DestroyDevice();
                }
                catch { }

                form.Close();
                form.Dispose();
            }
            catch (Exception ex)
            {
                Core.ErrorDialog(ex);
            }
        }

        /// <summary>
        /// Starts Run on a new thread with a single-threaded apartment, which Windows Forms needs
        /// for dialogs and the clipboard, and returns at once. Each call gets its own window,
        /// device and message loop.
        /// </summary>
        public static void Create(Formula f)
        {
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Run));
            t.ApartmentState = System.Threading.ApartmentState.STA;
            t.Start(f);
        }

        private void View3D_Shown(object sender, EventArgs e)
        {
        }

        private void View3D_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {
            
        }

        /// <summary>
        /// With any mouse button held, the drag in pixels times 0.01 becomes a rotation in radians:
        /// a 100-pixel horizontal drag turns 1 radian about Y. Premultiplying applies the turn
        /// about the camera's own axes.
        /// </summary>
        private void panel1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.None)
            {
                Vector2 dragVect = new Vector2();
                dragVect.X = e.Location.X - lastMousePos.X;
                dragVect.Y = e.Location.Y - lastMousePos.Y;
                dragVect *= 0.01f;
                camMatrix = Matrix.RotationX(dragVect.Y) * Matrix.RotationY(dragVect.X) * camMatrix;
            }
            lastMousePos = e.Location;
        }

        private void View3D_MouseWheel(object sender, MouseEventArgs e)
        {
            // Each wheel notch of 120 multiplies r by exp(0.12), about 1.13, and a notch the other
            // way by about 0.89. Because the factor is exponential, r never reaches zero or
            // changes sign.
            r *= (float)Math.Exp(e.Delta * 0.001);
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        bool approximate = false;
        private void button1_MouseDown(object sender, MouseEventArgs e)
        {
            approximate = true;
        }

        private void button1_MouseUp(object sender, MouseEventArgs e)
        {
            approximate = false;
        }

        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {
            this.panel1.Focus();
        }

        private void techniqueComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Also stored as the default, so the next window starts with this technique.
            this.technique = techniqueComboBox.SelectedIndex;
            defSelectedTechnique = technique;
        }

        private void checkBoxHq_CheckedChanged(object sender, EventArgs e)
        {
            // Also stored as the default, which the next window's constructor applies.
            use_hq_meshes = checkBoxHq.Checked;
            defUseHqMesh = use_hq_meshes;
        }

        /// <summary>
        /// Opens a modal property grid on a clone of the present parameters. When the dialog
        /// closes, the clone is applied with device.Reset whichever way it was closed. If that
        /// reset throws, the previous parameters are restored, the device is reset with them, and a
        /// message box says the settings were reverted.
        /// </summary>
        void runDeviceSetup()
        {
            Form f = new Form();
            PropertyGrid grid = new PropertyGrid();
            grid.Parent = f;
            grid.Dock = DockStyle.Fill;
            // Editing a clone leaves presentParams untouched until the reset is attempted, so the
            // old values remain for the fallback.
            PresentParameters pp = (PresentParameters)this.presentParams.Clone();
            grid.SelectedObject = pp;
            grid.Show();
            f.ShowDialog();
            PresentParameters pp_before = this.presentParams;
            this.presentParams = pp;
            try
            {
                this.device.Reset(new PresentParameters[] { this.presentParams });
            }
            catch (Exception)
            {
                this.presentParams = pp_before;
                this.device.Reset(new PresentParameters[] { this.presentParams });
                MessageBox.Show("Konnte Renderdevice-Einstellungen nicht ändern.\nEinige der ausgewählten Features werden von Ihrer Grafikkarte nicht unterstützt.\nEinstellungen wurden auf letzten Stand zurückgesetzt.", "Error");
            }
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            runDeviceSetup();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            runDeviceSetup();
        }

        /// <summary>
        /// Saves back buffer 0 as an image file. The format follows the chosen file's extension,
        /// lowercased, with jpeg and jpg both giving JPEG. Any other extension writes nothing, but
        /// the surface is still disposed.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (device != null)
            {
                if (exportSaveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string fn = exportSaveFileDialog.FileName;
                    string ext = Path.GetExtension(fn).Substring(1).ToLowerInvariant();
                    Microsoft.DirectX.Direct3D.Surface backBuffer = device.GetBackBuffer(0, 0, BackBufferType.Mono);
                    switch (ext)
                    {
                        case "bmp": SurfaceLoader.Save(fn, ImageFileFormat.Bmp, backBuffer); break;
                        case "jpeg":
                        case "jpg": SurfaceLoader.Save(fn, ImageFileFormat.Jpg, backBuffer); break;
                        case "png": SurfaceLoader.Save(fn, ImageFileFormat.Png, backBuffer); break;
                        case "tga": SurfaceLoader.Save(fn, ImageFileFormat.Tga, backBuffer); break;
                        case "dds": SurfaceLoader.Save(fn, ImageFileFormat.Dds, backBuffer); break;
                    }

                    backBuffer.Dispose();
                }
            }
        }

        private void constraintsToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            
        }

        private void loggingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// The dialog opens on the current background colour, and bgcolor changes only on OK.
        /// </summary>
        private void hintergrundfarbeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            colorDialog1.Color = bgcolor;
            if (colorDialog1.ShowDialog() == DialogResult.OK)
            {
                bgcolor = colorDialog1.Color;
            }
        }

        /// <summary>
        /// Copies back buffer 0 to the clipboard as an image.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Microsoft.DirectX.Direct3D.Surface backBuffer = device.GetBackBuffer(0, 0, BackBufferType.Mono);
            GraphicsStream imageStream = Microsoft.DirectX.Direct3D.SurfaceLoader.SaveToStream(ImageFileFormat.Bmp, backBuffer);
            // The back buffer is encoded as BMP in memory and then loaded as a System.Drawing
            // image for the clipboard. Mono's clipboard reads that image only when a program
            // pastes, so it is kept until the next copy replaces it.
            if (clipboardImage != null) clipboardImage.Dispose();
            clipboardImage = System.Drawing.Image.FromStream(imageStream);
            Clipboard.SetImage(clipboardImage);
            imageStream.Close();
            backBuffer.Dispose();
        }

        private void label3_Click(object sender, EventArgs e)
        {

        }

        private void bondSizeUpDown_ValueChanged(object sender, EventArgs e)
        {
            // Stored for the next window. Frame reads the spinner itself each frame.
            defBondSize = bondSizeUpDown.Value;
        }

        private void atomSizeUpDown_ValueChanged(object sender, EventArgs e)
        {
            defAtomSize = atomSizeUpDown.Value;
        }

        /// <summary>
        /// Renders length times fps frames from the current camera, disables the form meanwhile,
        /// and rotates camMatrix by fixed angles after each frame. Unless preview is set, each
        /// presented back buffer is copied into the AVI writer's bitmap and appended. There is no
        /// picking, hover text or overlay, and fTime is frame / fps so shader animation follows
        /// video time. The camera is left at its final rotation.
        /// </summary>
        private void renderSequence(bool preview)
        {
            // Processes pending events before the file dialog opens. A cancelled dialog returns
            // before anything changes.
            Application.DoEvents();

            if (!preview)
            {
                if (sequenceSaveFileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
            }

            this.Enabled = false;

            AviWriter avi = null;
            Bitmap avi_graphic=null;
            if (!preview)
            {
                avi = new AviWriter();
                // The video frame size is panel1's current size, so the size combo box decides the
                // output resolution.
                avi_graphic = avi.Open(sequenceSaveFileDialog.FileName, (int)sequenceFpsInput.Value, panel1.Width, panel1.Height);
                this.Activate();
            }

            float fps = (float)sequenceFpsInput.Value;
            float length = (float)sequenceLengthInput.Value;
            float atomSizePreFe = (float)atomSizeUpDown.Value * 0.01f;
            float bondSize = (float)bondSizeUpDown.Value * 0.01f * atomSizePreFe;

            // The frame count is truncated: 4 seconds at 25 fps gives 100 frames, and 2.5 seconds
            // at 3 fps gives 7.
            int framecount = (int)(length * fps);

            // Revolutions per second become radians per frame. At 0.5 revolutions per second and
            // 25 fps each frame turns 0.5 / 25 * 2pi, about 0.126 radians. The X speed turns about
            // the Y axis, like a horizontal drag.
            float rpsX = (float)sequenceRpsXInput.Value / fps * 2 * (float)Math.PI;
            float rpsY = (float)sequenceRpsYInput.Value / fps * 2 * (float)Math.PI;

            for (int frame = 0; frame < framecount; frame++)
            {
                toolStripStatusLabel.Text = "frame " + frame + " / " + framecount + " ...";

                // Video time for this frame, so the shader's fTime advances by 1 / fps per frame
                // however slowly the frames render.
                float ctime = frame / fps;

                Matrix mView = Matrix.LookAtLH(
                    new Vector3(camMatrix.M41 - camMatrix.M31 * r, camMatrix.M42 - camMatrix.M32 * r, camMatrix.M43 - camMatrix.M33 * r),
                    new Vector3(0, 0, 0),
                    new Vector3(camMatrix.M21, camMatrix.M22, camMatrix.M23));
                Matrix mProjection = Matrix.PerspectiveFovLH((float)Math.PI * zoom, (float)device.Viewport.Width / device.Viewport.Height, clipNear, clipFar);
                Vector3 camPos = new Vector3(camMatrix.M41 - camMatrix.M31 * r, camMatrix.M42 - camMatrix.M32 * r, camMatrix.M43 - camMatrix.M33 * r);

                if (effect != null)
                {
                    effect.SetValue(ehTime, ctime);
                    effect.SetValue(ehView, mView);
                    effect.SetValue(ehProjection, mProjection);
                    Vector4 camPos4 = new Vector4(camMatrix.M41 - camMatrix.M31 * r, camMatrix.M42 - camMatrix.M32 * r, camMatrix.M43 - camMatrix.M33 * r, 1.0f);
                    effect.SetValue(ehViewPosition, camPos4);
                }

                Vector3 lightDir = new Vector3(camMatrix.M31, camMatrix.M32, camMatrix.M33);
                lightDir.Normalize();
                device.Lights[1].Direction = lightDir;
                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, bgcolor, 1, 0);
                device.BeginScene();

                Matrix mWorldStep = Matrix.Identity;
                if (sphereMesh != null && sphereMeshH != null && cylinderMesh != null && effect != null)
                {
                    foreach (Atom3D atom in formula.Atoms)
                    {
                        mWorldStep.M41 = atom.P.X;
                        mWorldStep.M42 = atom.P.Y;
                        mWorldStep.M43 = atom.P.Z;

                        float scale = (float)atom.E.Radius * atomSizePreFe;
                        mWorldStep.M11 = scale;
                        mWorldStep.M22 = scale;
                        mWorldStep.M33 = scale;

                        effect.SetValue(ehWorld, mWorldStep);
                        effect.SetValue(ehColor, ColorValue.FromColor(atom.E.Color));
                        effect.Begin(0);

                        effect.BeginPass(0);
                        if (use_hq_meshes)
                        {
                            sphereMeshH.DrawSubset(0);
                        }
                        else
                        {
                            sphereMesh.DrawSubset(0);
                        }
                        effect.EndPass();

                        effect.End();
                    }

                    // draw connections
                    if (bondSize > 0)
                    {
                        foreach (Connection3D con in formula.Connections)
                        {
                            Vector3 mid = (con.A.P + con.B.P) * 0.5f;
                            Vector3 z = mid - con.A.P;
                            Vector3 y = Vector3.Cross(z, new Vector3(0f, 0f, 1));
                            Vector3 x = Vector3.Cross(z, y);

                            y.Normalize();
                            x.Normalize();

                            float s = (float)Math.Min(con.A.E.Radius, con.B.E.Radius) * 0.3333f * bondSize;
                            y *= s;
                            x *= s;

                            mWorldStep.M11 = y.X;
                            mWorldStep.M12 = y.Y;
                            mWorldStep.M13 = y.Z;

                            mWorldStep.M21 = x.X;
                            mWorldStep.M22 = x.Y;
                            mWorldStep.M23 = x.Z;

                            mWorldStep.M31 = z.X;
                            mWorldStep.M32 = z.Y;
                            mWorldStep.M33 = z.Z;

                            mWorldStep.M41 = mid.X;
                            mWorldStep.M42 = mid.Y;
                            mWorldStep.M43 = mid.Z;

                            effect.SetValue(ehWorld, mWorldStep);
                            effect.SetValue(ehColor, ColorValue.FromColor(System.Drawing.Color.Gray));

                            effect.Begin(0);
                            effect.BeginPass(0);
                            cylinderMesh.DrawSubset(0);
                            effect.EndPass();
                            effect.End();
                        }
                    }

                    // draw constraints
                    if (constraintsToolStripMenuItem.Checked)
                    {
                        effect.SetValue(ehColor, ColorValue.FromColor(Color.White));
                        foreach (Constraint3D con in formula.Constraints)
                        {
                            Vector3 mid = (con.A.P + con.B.P) * 0.5f;
                            Vector3 z = mid - con.A.P;
                            Vector3 y = Vector3.Cross(z, new Vector3(0f, 0f, 1));
                            Vector3 x = Vector3.Cross(z, y);
                            y.Normalize();
                            x.Normalize();
                            z.Normalize();

                            z *= con.Distance * 0.5f;

                            mWorldStep.M11 = y.X;
                            mWorldStep.M12 = y.Y;
                            mWorldStep.M13 = y.Z;

                            mWorldStep.M21 = x.X;
                            mWorldStep.M22 = x.Y;
                            mWorldStep.M23 = x.Z;

                            mWorldStep.M31 = z.X;
                            mWorldStep.M32 = z.Y;
                            mWorldStep.M33 = z.Z;

                            mWorldStep.M41 = mid.X;
                            mWorldStep.M42 = mid.Y;
                            mWorldStep.M43 = mid.Z;

                            effect.SetValue(ehWorld, mWorldStep);

                            effect.Begin(0);
                            effect.BeginPass(0);
                            cylinderMesh.DrawSubset(0);
                            effect.EndPass();
                            effect.End();
                        }
                    }
                }
                else
                {
                    Console.WriteLine("Sphere mesh is null");
                }

                device.EndScene();

                device.Present();

                // Lets the window repaint and the status label update. The form stays disabled, so
                // user input has no effect during the sequence.
                Application.DoEvents();

                if (!preview)
                {
                    // The back buffer is encoded as BMP, decoded, and drawn starting at the bottom
                    // with a negative height. This flips it vertically into avi_graphic before
                    // AddFrame.
                    Graphics rwgraphic = Graphics.FromImage(avi_graphic);
                    Microsoft.DirectX.Direct3D.Surface backBuffer = device.GetBackBuffer(0, 0, BackBufferType.Mono);
                    GraphicsStream frameStream = Microsoft.DirectX.Direct3D.SurfaceLoader.SaveToStream(ImageFileFormat.Bmp, backBuffer);

                    System.Drawing.Image frameImage = System.Drawing.Image.FromStream(frameStream);
                    rwgraphic.DrawImage(frameImage, 0, avi_graphic.Height, avi_graphic.Width, -avi_graphic.Height);

                    frameImage.Dispose();
                    frameStream.Close();
                    backBuffer.Dispose();
                    rwgraphic.Dispose();

                    avi.AddFrame();
                }

                // The rotation is applied after the frame is captured, so frame 0 shows the camera
                // as it was when rendering started.
                camMatrix = Matrix.RotationX(rpsY) * Matrix.RotationY(rpsX) * camMatrix;
            }

            if (!preview)
            {
                avi.Close();
            }
            
            this.Enabled = true;
            Application.DoEvents();

            if (!preview)
            {
                try
                {
                    // Opens the finished file with the program the system associates with it. Any
                    // failure to start one is ignored.
                    Process.Start(sequenceSaveFileDialog.FileName);
                }
                catch (Exception)
                {
                }
            }
        }

        private void renderButton_Click(object sender, EventArgs e)
        {
            toolStripStatusLabel.Text = "rendering sequence file ...";
            renderSequence(false);
            toolStripStatusLabel.Text = "ok";
        }

        private void previewButton_Click(object sender, EventArgs e)
        {
            toolStripStatusLabel.Text = "preview rendering (not realtime)";
            renderSequence(true);
            toolStripStatusLabel.Text = "ok";
        }

        /// <summary>
        /// Resizes the form so that panel1, which is anchored on all sides, ends up at the chosen
        /// "WxH" size. The current difference between form and panel sizes is added. If the form is
        /// 40 wider and 200 taller than the panel, "640x480" sets it to 680x680. The "-" entry
        /// leaves the size alone.
        /// </summary>
        private void sizeComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (sizeComboBox.SelectedItem.ToString() != "-")
            {
                string[] ss = sizeComboBox.SelectedItem.ToString().Split('x');
                int dw = this.Width-panel1.Width;
                int dh = this.Height-panel1.Height;
                this.Size = new Size(int.Parse(ss[0]) + dw, int.Parse(ss[1]) + dh);
            }
        }

        private void View3D_ResizeBegin(object sender, EventArgs e)
        {
            // A manual resize puts the list back on "-". The change handler then sees that entry
            // and does not resize.
            sizeComboBox.SelectedIndex = 0;
        }
        
        /// <summary>
        /// Disposes the designer's component container, then the form itself. Device resources are
        /// freed separately by DestroyDevice in Run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. panel1 is the render area anchored on all sides. The spinners'
        /// initial values here are replaced by the static defaults in the constructor. feUpDown and
        /// label9 are created alongside the other controls.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(View3D));
            this.panel1 = new System.Windows.Forms.Panel();
            this.atomSizeUpDown = new System.Windows.Forms.NumericUpDown();
            this.techniqueComboBox = new System.Windows.Forms.ComboBox();
            this.checkBoxHq = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.solveCheckBox = new System.Windows.Forms.CheckBox();
            this.exportSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.label3 = new System.Windows.Forms.Label();
            this.bondSizeUpDown = new System.Windows.Forms.NumericUpDown();
            this.sizeComboBox = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.previewButton = new System.Windows.Forms.Button();
            this.sequenceRpsYInput = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.renderButton = new System.Windows.Forms.Button();
            this.sequenceFpsInput = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.sequenceLengthInput = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.sequenceRpsXInput = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.sequenceSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel4 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.constraintsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loggingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.hintergrundfarbeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.feUpDown = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.atomSizeUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bondSizeUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sequenceRpsYInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sequenceFpsInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sequenceLengthInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sequenceRpsXInput)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.feUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(12, 64);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(845, 350);
            this.panel1.TabIndex = 0;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            this.panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDown);
            this.panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseMove);
            // 
            // atomSizeUpDown
            // 
            this.atomSizeUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.atomSizeUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.atomSizeUpDown.Location = new System.Drawing.Point(811, 39);
            this.atomSizeUpDown.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.atomSizeUpDown.Name = "atomSizeUpDown";
            this.atomSizeUpDown.Size = new System.Drawing.Size(46, 20);
            this.atomSizeUpDown.TabIndex = 2;
            this.atomSizeUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.atomSizeUpDown.ValueChanged += new System.EventHandler(this.atomSizeUpDown_ValueChanged);
            // 
            // techniqueComboBox
            // 
            this.techniqueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.techniqueComboBox.FormattingEnabled = true;
            this.techniqueComboBox.Location = new System.Drawing.Point(173, 39);
            this.techniqueComboBox.Name = "techniqueComboBox";
            this.techniqueComboBox.Size = new System.Drawing.Size(214, 21);
            this.techniqueComboBox.TabIndex = 3;
            this.techniqueComboBox.SelectedIndexChanged += new System.EventHandler(this.techniqueComboBox_SelectedIndexChanged);
            // 
            // checkBoxHq
            // 
            this.checkBoxHq.AutoSize = true;
            this.checkBoxHq.Location = new System.Drawing.Point(431, 41);
            this.checkBoxHq.Name = "checkBoxHq";
            this.checkBoxHq.Size = new System.Drawing.Size(128, 17);
            this.checkBoxHq.TabIndex = 4;
            this.checkBoxHq.Text = "High-quality rendering";
            this.checkBoxHq.UseVisualStyleBackColor = true;
            this.checkBoxHq.CheckedChanged += new System.EventHandler(this.checkBoxHq_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(94, 42);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Render mode";
            // 
            // solveCheckBox
            // 
            this.solveCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.solveCheckBox.AutoSize = true;
            this.solveCheckBox.Checked = true;
            this.solveCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.solveCheckBox.Location = new System.Drawing.Point(12, 38);
            this.solveCheckBox.Name = "solveCheckBox";
            this.solveCheckBox.Size = new System.Drawing.Size(42, 23);
            this.solveCheckBox.TabIndex = 6;
            this.solveCheckBox.Text = "solve";
            this.solveCheckBox.UseVisualStyleBackColor = true;
            // 
            // exportSaveFileDialog
            // 
            this.exportSaveFileDialog.DefaultExt = "jpg";
            this.exportSaveFileDialog.Filter = "JPEG|*.jpg|Bitmap|*.bmp|PNG|*.png|TGA|*.tga|DDS|*.dds";
            // 
            // colorDialog1
            // 
            this.colorDialog1.Color = System.Drawing.Color.DarkGray;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(694, 43);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(13, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "d";
            this.label3.Click += new System.EventHandler(this.label3_Click);
            // 
            // bondSizeUpDown
            // 
            this.bondSizeUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bondSizeUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.bondSizeUpDown.Location = new System.Drawing.Point(713, 39);
            this.bondSizeUpDown.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.bondSizeUpDown.Name = "bondSizeUpDown";
            this.bondSizeUpDown.Size = new System.Drawing.Size(46, 20);
            this.bondSizeUpDown.TabIndex = 10;
            this.bondSizeUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.bondSizeUpDown.ValueChanged += new System.EventHandler(this.bondSizeUpDown_ValueChanged);
            // 
            // sizeComboBox
            // 
            this.sizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sizeComboBox.FormattingEnabled = true;
            this.sizeComboBox.Items.AddRange(new object[] {
            "-",
            "240x160",
            "320x240",
            "640x360",
            "640x480",
            "720x576",
            "720x405",
            "800x450",
            "800x600",
            "1280x720"});
            this.sizeComboBox.Location = new System.Drawing.Point(95, 47);
            this.sizeComboBox.Name = "sizeComboBox";
            this.sizeComboBox.Size = new System.Drawing.Size(59, 21);
            this.sizeComboBox.TabIndex = 11;
            this.sizeComboBox.SelectedValueChanged += new System.EventHandler(this.sizeComboBox_SelectedValueChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(96, 32);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(27, 13);
            this.label8.TabIndex = 10;
            this.label8.Text = "Size";
            // 
            // previewButton
            // 
            this.previewButton.Location = new System.Drawing.Point(11, 22);
            this.previewButton.Name = "previewButton";
            this.previewButton.Size = new System.Drawing.Size(68, 23);
            this.previewButton.TabIndex = 9;
            this.previewButton.Text = "Preview";
            this.previewButton.UseVisualStyleBackColor = true;
            this.previewButton.Click += new System.EventHandler(this.previewButton_Click);
            // 
            // sequenceRpsYInput
            // 
            this.sequenceRpsYInput.DecimalPlaces = 2;
            this.sequenceRpsYInput.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.sequenceRpsYInput.Location = new System.Drawing.Point(299, 48);
            this.sequenceRpsYInput.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.sequenceRpsYInput.Name = "sequenceRpsYInput";
            this.sequenceRpsYInput.Size = new System.Drawing.Size(72, 20);
            this.sequenceRpsYInput.TabIndex = 8;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(179, 50);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(114, 13);
            this.label7.TabIndex = 7;
            this.label7.Text = "Y-Rotation speed (1/s)";
            // 
            // renderButton
            // 
            this.renderButton.Location = new System.Drawing.Point(11, 47);
            this.renderButton.Name = "renderButton";
            this.renderButton.Size = new System.Drawing.Size(68, 23);
            this.renderButton.TabIndex = 6;
            this.renderButton.Text = "Render";
            this.renderButton.UseVisualStyleBackColor = true;
            this.renderButton.Click += new System.EventHandler(this.renderButton_Click);
            // 
            // sequenceFpsInput
            // 
            this.sequenceFpsInput.Location = new System.Drawing.Point(520, 48);
            this.sequenceFpsInput.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.sequenceFpsInput.Name = "sequenceFpsInput";
            this.sequenceFpsInput.Size = new System.Drawing.Size(52, 20);
            this.sequenceFpsInput.TabIndex = 5;
            this.sequenceFpsInput.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(417, 50);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(97, 13);
            this.label6.TabIndex = 4;
            this.label6.Text = "Frames per second";
            // 
            // sequenceLengthInput
            // 
            this.sequenceLengthInput.DecimalPlaces = 1;
            this.sequenceLengthInput.Location = new System.Drawing.Point(520, 25);
            this.sequenceLengthInput.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.sequenceLengthInput.Name = "sequenceLengthInput";
            this.sequenceLengthInput.Size = new System.Drawing.Size(52, 20);
            this.sequenceLengthInput.TabIndex = 3;
            this.sequenceLengthInput.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(400, 27);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(114, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Sequence length [sec]";
            // 
            // sequenceRpsXInput
            // 
            this.sequenceRpsXInput.DecimalPlaces = 2;
            this.sequenceRpsXInput.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.sequenceRpsXInput.Location = new System.Drawing.Point(299, 25);
            this.sequenceRpsXInput.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.sequenceRpsXInput.Name = "sequenceRpsXInput";
            this.sequenceRpsXInput.Size = new System.Drawing.Size(72, 20);
            this.sequenceRpsXInput.TabIndex = 1;
            this.sequenceRpsXInput.Value = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(179, 27);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(114, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "X-Rotation speed (1/s)";
            // 
            // sequenceSaveFileDialog
            // 
            this.sequenceSaveFileDialog.DefaultExt = "avi";
            this.sequenceSaveFileDialog.Filter = "Avi files|*.avi|All files|*.*";
            this.sequenceSaveFileDialog.Title = "Save sequence ...";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.BackColor = System.Drawing.Color.Gainsboro;
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.renderButton);
            this.groupBox1.Controls.Add(this.sequenceFpsInput);
            this.groupBox1.Controls.Add(this.sizeComboBox);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.previewButton);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.sequenceRpsXInput);
            this.groupBox1.Controls.Add(this.sequenceLengthInput);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.sequenceRpsYInput);
            this.groupBox1.ForeColor = System.Drawing.Color.Black;
            this.groupBox1.Location = new System.Drawing.Point(12, 420);
            this.groupBox1.MinimumSize = new System.Drawing.Size(585, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(845, 81);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Sequence Renderer";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(790, 43);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(15, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "D";
            // 
            // statusStrip1
            // 
            this.statusStrip1.BackgroundImage = global::Program.Properties.Resources.bar;
            this.statusStrip1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.statusStrip1.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel4,
            this.toolStripStatusLabel,
            this.toolStripStatusLabel3,
            this.toolStripStatusLabel2});
            this.statusStrip1.Location = new System.Drawing.Point(0, 509);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(869, 22);
            this.statusStrip1.TabIndex = 14;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(125, 17);
            this.toolStripStatusLabel1.Text = "Chemitorium - 3D View";
            // 
            // toolStripStatusLabel4
            // 
            this.toolStripStatusLabel4.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripStatusLabel4.Margin = new System.Windows.Forms.Padding(20, 3, 0, 2);
            this.toolStripStatusLabel4.Name = "toolStripStatusLabel4";
            this.toolStripStatusLabel4.Size = new System.Drawing.Size(45, 17);
            this.toolStripStatusLabel4.Text = "Status: ";
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(20, 17);
            this.toolStripStatusLabel.Text = "ok";
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new System.Drawing.Size(458, 17);
            this.toolStripStatusLabel3.Spring = true;
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripStatusLabel2.IsLink = true;
            this.toolStripStatusLabel2.LinkColor = System.Drawing.SystemColors.ControlText;
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(186, 17);
            this.toolStripStatusLabel2.Text = "http://sample-site.example/chemistry";
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackgroundImage = global::Program.Properties.Resources.bar;
            this.menuStrip1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.menuStrip1.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.viewToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(869, 27);
            this.menuStrip1.TabIndex = 8;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(41, 23);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripMenuItem.Image")));
            this.saveToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(253, 24);
            this.saveToolStripMenuItem.Text = "Save image as ...";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(250, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(253, 24);
            this.exitToolStripMenuItem.Text = "Close this window ...";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(44, 23);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("copyToolStripMenuItem.Image")));
            this.copyToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(285, 24);
            this.copyToolStripMenuItem.Text = "Copy Image to Clipboard";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.optionsToolStripMenuItem,
            this.toolStripSeparator2,
            this.constraintsToolStripMenuItem,
            this.loggingToolStripMenuItem,
            this.toolStripSeparator3,
            this.hintergrundfarbeToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(50, 23);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(188, 24);
            this.optionsToolStripMenuItem.Text = "Device settings";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(185, 6);
            // 
            // constraintsToolStripMenuItem
            // 
            this.constraintsToolStripMenuItem.CheckOnClick = true;
            this.constraintsToolStripMenuItem.Name = "constraintsToolStripMenuItem";
            this.constraintsToolStripMenuItem.Size = new System.Drawing.Size(188, 24);
            this.constraintsToolStripMenuItem.Text = "Show Constraints";
            this.constraintsToolStripMenuItem.CheckedChanged += new System.EventHandler(this.constraintsToolStripMenuItem_CheckedChanged);
            // 
            // loggingToolStripMenuItem
            // 
            this.loggingToolStripMenuItem.CheckOnClick = true;
            this.loggingToolStripMenuItem.Name = "loggingToolStripMenuItem";
            this.loggingToolStripMenuItem.Size = new System.Drawing.Size(188, 24);
            this.loggingToolStripMenuItem.Text = "Log overlay";
            this.loggingToolStripMenuItem.Click += new System.EventHandler(this.loggingToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(185, 6);
            // 
            // hintergrundfarbeToolStripMenuItem
            // 
            this.hintergrundfarbeToolStripMenuItem.Name = "hintergrundfarbeToolStripMenuItem";
            this.hintergrundfarbeToolStripMenuItem.Size = new System.Drawing.Size(188, 24);
            this.hintergrundfarbeToolStripMenuItem.Text = "Background Color";
            this.hintergrundfarbeToolStripMenuItem.Click += new System.EventHandler(this.hintergrundfarbeToolStripMenuItem_Click);
            // 
            // feUpDown
            // 
            this.feUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.feUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.feUpDown.Location = new System.Drawing.Point(619, 38);
            this.feUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.feUpDown.Name = "feUpDown";
            this.feUpDown.Size = new System.Drawing.Size(46, 20);
            this.feUpDown.TabIndex = 15;
            this.feUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(600, 42);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(20, 13);
            this.label9.TabIndex = 16;
            this.label9.Text = "FE";
            // 
            // View3D
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.ClientSize = new System.Drawing.Size(869, 531);
            this.Controls.Add(this.feUpDown);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.solveCheckBox);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.checkBoxHq);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.atomSizeUpDown);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.techniqueComboBox);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bondSizeUpDown);
            this.Controls.Add(this.label3);
            this.ForeColor = System.Drawing.Color.Black;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "View3D";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "3D View";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.View3D_FormClosing);
            this.Shown += new System.EventHandler(this.View3D_Shown);
            this.ResizeBegin += new System.EventHandler(this.View3D_ResizeBegin);
            ((System.ComponentModel.ISupportInitialize)(this.atomSizeUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bondSizeUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sequenceRpsYInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sequenceFpsInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sequenceLengthInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sequenceRpsXInput)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.feUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Its value is passed to formula.ApproximationStep on each pass of Run's loop while solve
        /// is checked.
        /// </summary>
        private NumericUpDown feUpDown;
        private Label label9;
    }
}
