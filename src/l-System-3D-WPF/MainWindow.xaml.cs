/*
 * Turns the text boxes into a 3D L-system drawing and lets the user view it from different angles
 * with the mouse. MakeString grows the axiom by applying the rules for the given number of
 * iterations, then replaces characters as the command lines direct. DrawString reads the numeric
 * fields and hands the result to DrawStringLow, which walks it like a turtle and adds one thin box
 * for each drawn segment to model3DGroup. Mouse drags append rotations or translations to
 * transformGroup, and the wheel moves the camera along Z. The patterns can be saved to and loaded
 * from XML files.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Xml;

namespace l_System3D_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the expanded and command-replaced string; MakeString rebuilds it and DrawString
        /// reads it right after.
        /// </summary>
        private StringBuilder drawString;

        /// <summary>
        /// The visual that carries the drawing; DrawString sets its content to model3DGroup and its
        /// transform to transformGroup.
        /// </summary>
        ModelVisual3D baseModel;
        PerspectiveCamera camera;
        Viewport3D viewport3D;
        DirectionalLight light;
        ModelVisual3D modelVisual3DLight;
        /// <summary>
        /// Collects every segment built for the current drawing; ButtonGo_Click clears it before
        /// redrawing, since DrawString only adds to it.
        /// </summary>
        Model3DGroup model3DGroup;
        /// <summary>
        /// Reused to hold the segment most recently built by DrawStringLow.
        /// </summary>
        GeometryModel3D geometryBaseBox;
        /// <summary>
        /// Accumulates one transform per mouse-move step, applied in the order added; only
        /// ButtonResetCamera_Click empties it.
        /// </summary>
        Transform3DGroup transformGroup;

        /// <summary>
        /// Last mouse position in GridDraw coordinates; the press handlers set it, and the move
        /// handler reads it and then updates it.
        /// </summary>
        double mX;
        double mY;
        /// <summary>
        /// Rotation or translation steps whose size is no larger than this threshold are skipped,
        /// so moves without real motion add nothing to transformGroup.
        /// </summary>
        double smallD = 1e-6;
        /// <summary>
        /// Pixels of drag per unit of translation, so a 40-pixel drag moves the drawing by one
        /// unit.
        /// </summary>
        double translateSensitivity = 40;
        /// <summary>
        /// Starting and reset Z of the camera, which looks along +Z toward the origin.
        /// </summary>
        double defCameraZ = -32;

        /// <summary>
        /// Chosen by which mouse button was last pressed over GridDraw; any button release sets it
        /// back to none.
        /// </summary>
        private state currState = state.none;
        private enum state { none, rotate, translate }

        /// <summary>
        /// Builds a box standing on the y=0 plane, with x and z running from -w/2 to w/2 and y from
        /// 0 to h; its eight corners are shared by twelve triangles, two per face.
        /// </summary>
        private GeometryModel3D CreateBox(double h, double w, Color c)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            // Halving turns the full width into a half-extent, so w=2 puts the corners at x and z
            // of ±1.
            w /= 2;
            mesh.Positions.Add(new Point3D(-w, 0, w));
            mesh.Positions.Add(new Point3D(w, 0, w));
            mesh.Positions.Add(new Point3D(w, h, w));
            mesh.Positions.Add(new Point3D(-w, h, w));
            mesh.Positions.Add(new Point3D(-w, 0, -w));
            mesh.Positions.Add(new Point3D(w, 0, -w));
            mesh.Positions.Add(new Point3D(w, h, -w));
            mesh.Positions.Add(new Point3D(-w, h, -w));
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(3);
            mesh.TriangleIndices.Add(0);

            mesh.TriangleIndices.Add(6);
            mesh.TriangleIndices.Add(5);
            mesh.TriangleIndices.Add(4);
            mesh.TriangleIndices.Add(4);
            mesh.TriangleIndices.Add(7);
            mesh.TriangleIndices.Add(6);

            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(5);
            mesh.TriangleIndices.Add(6);
            mesh.TriangleIndices.Add(6);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(1);

            mesh.TriangleIndices.Add(4);
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(3);
            mesh.TriangleIndices.Add(3);
            mesh.TriangleIndices.Add(7);
            mesh.TriangleIndices.Add(4);

            mesh.TriangleIndices.Add(7);
            mesh.TriangleIndices.Add(3);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(6);
            mesh.TriangleIndices.Add(7);

            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(4);
            mesh.TriangleIndices.Add(4);
            mesh.TriangleIndices.Add(5);
            mesh.TriangleIndices.Add(1);
            return new GeometryModel3D(mesh, new DiffuseMaterial(new SolidColorBrush(c)));
        }
        private Vector3D ScaleVector(Vector3D vector, double length)
        {
            // The factor is target length over current length; for (3,4,0) scaled to 1 it is 0.2,
            // giving (0.6,0.8,0). The input must have non-zero length.
            double scale = length / vector.Length;
            return new Vector3D(vector.X * scale, vector.Y * scale, vector.Z * scale);
        }
        private void AddTriangle(MeshGeometry3D mesh, Point3D point1, Point3D point2, Point3D point3)
        {
            // Positions are counted before the append so the three new indices point at the points
            // just added; vertices are never shared between triangles.
            int index = mesh.Positions.Count;
            mesh.Positions.Add(point1);
            mesh.Positions.Add(point2);
            mesh.Positions.Add(point3);
            mesh.TriangleIndices.Add(index++);
            mesh.TriangleIndices.Add(index++);
            mesh.TriangleIndices.Add(index);
        }
        private GeometryModel3D Create3DLine(Point3D p1, Point3D p2, Color c, double w, Vector3D up)
        {
            Vector3D diff = p2 - p1;
            MeshGeometry3D mesh = new MeshGeometry3D();
            // axis1 follows up, and axis2 is perpendicular to both the segment and up; both are
            // cut to half the thickness, so each end is a square of side w around p1 or p2. up
            // must not be parallel to p2 - p1, or the cross product is zero.
            Vector3D axis1 = ScaleVector(up, w / 2);
            Vector3D axis2 = Vector3D.CrossProduct(diff, axis1);
            axis2 = ScaleVector(axis2, w / 2);
            Point3D corner1 = p1 + axis1 + axis2;
            Point3D corner2 = p1 - axis1 + axis2;
            Point3D corner3 = p1 + axis1 - axis2;
            Point3D corner4 = p1 - axis1 - axis2;
            Point3D corner5 = p2 + axis1 + axis2;
            Point3D corner6 = p2 - axis1 + axis2;
            Point3D corner7 = p2 + axis1 - axis2;
            Point3D corner8 = p2 - axis1 - axis2;

            // The four side faces come first, two triangles each; the cap at p1 (corners 1–4) and
            // the cap at p2 (corners 5–8) follow.
            AddTriangle(mesh, corner1, corner2, corner6);
            AddTriangle(mesh, corner1, corner6, corner5);
            AddTriangle(mesh, corner1, corner5, corner7);
            AddTriangle(mesh, corner1, corner7, corner3);
            AddTriangle(mesh, corner3, corner7, corner8);
            AddTriangle(mesh, corner3, corner8, corner4);
            AddTriangle(mesh, corner4, corner8, corner6);
            AddTriangle(mesh, corner4, corner6, corner2);
            AddTriangle(mesh, corner1, corner3, corner4);
            AddTriangle(mesh, corner1, corner4, corner2);
            AddTriangle(mesh, corner5, corner6, corner8);
            AddTriangle(mesh, corner5, corner8, corner7);
            return new GeometryModel3D(mesh, new DiffuseMaterial(new SolidColorBrush(c)));
        }

        public MainWindow()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it reads GridDraw and the text boxes
            // that it creates.
            InitModel();
        }
        private void InitModel()
        {
            // The 90-degree angle runs the gradient vertically, from black at the top to dark blue
            // at the bottom.
            LinearGradientBrush linearGradientBrush = 
                new LinearGradientBrush(Colors.Black, Colors.DarkBlue, 90);
            GridDraw.Background = linearGradientBrush;
            //Viewport3D
             viewport3D = new Viewport3D();
            modelVisual3DLight = new ModelVisual3D();
            baseModel = new ModelVisual3D();
            model3DGroup = new Model3DGroup();            
            transformGroup = new Transform3DGroup();
            //Camera
            camera = new PerspectiveCamera();
            // The camera sits on the negative Z axis looking at the origin, where the drawing
            // starts.
            camera.Position = new Point3D(0, 0, defCameraZ);
            camera.LookDirection = new Vector3D(0, 0, 1);
            camera.FieldOfView = 60;
            camera.NearPlaneDistance = 0.125;          
            //Light
            light = new DirectionalLight();
            light.Color = System.Windows.Media.Colors.White;
            // Light shines along (1,0,1), so faces turned toward -X or -Z are lit and the others
            // stay dark.
            light.Direction = new Vector3D(1, 0, 1);
            modelVisual3DLight.Content = light;
            viewport3D.Camera = camera;
            viewport3D.Children.Add(modelVisual3DLight);
            viewport3D.Children.Add(baseModel);
            GridDraw.Children.Add(viewport3D);

            // Draws the pattern that is in the text boxes when the window opens.
            DrawString();
        }

        /// <summary>
        /// converts quaternion q to vector with magnitude dd
        /// </summary>
        private Vector3D QuatToVect(Quaternion q, double dd, Vector3D f)
        {
            // Rotates f scaled by dd with q; for q 90° about Z, dd 2 and f (1,0,0) it gives
            // (0,2,0).
            Matrix3D mtx = Matrix3D.Identity;
            mtx.Rotate(q);
            return mtx.Transform(f * dd);
        }
        /// <summary>
        /// Iterative method for drawstring
        /// </summary>
        private int DrawStringLow(int index, int max, string str, Point3D currLocation, 
            double lineLength, double lineThickness, double rotAngle, Quaternion quatRot, Quaternion quatUp)
        {
            // Both heading and up are derived by rotating this +X reference, one with quatRot and
            // one with quatUp.
            Vector3D dir = new Vector3D(1, 0, 0);
            Vector3D relXRot = new Vector3D(1, 0, 0);
            Vector3D relYRot = new Vector3D(0, 1, 0);
            Vector3D relZRot = new Vector3D(0, 0, 1);
            Vector3D f = new Vector3D();
            Color[] colors = new Color[] { System.Windows.Media.Colors.Red, 
            System.Windows.Media.Colors.Blue, 
            System.Windows.Media.Colors.Green };
            Point3D pt = new Point3D();
            Vector3D vectUp = new Vector3D();

            int i;

            //**************************************************************
            for (i = index; (i < max); i++)
            {
                // The color depends on the character's position in the string, not on a segment
                // count: an F at index 4 gets colors[1], blue.
                Color c = colors[(i) % colors.Length];
                switch (str[i])
                {
                    // move forward and store
                    case 'F':
                        // With lineLength 1 and an identity quatRot, f is (1,0,0), so the segment
                        // runs from the current point to one unit further along +X, which becomes
                        // the new current point.
                        f = QuatToVect(quatRot, lineLength, dir);
                        vectUp = QuatToVect(quatUp, 1, dir);
                        pt = currLocation + f;
                        geometryBaseBox = Create3DLine(currLocation, pt, c, lineThickness, vectUp);
                        model3DGroup.Children.Add(geometryBaseBox);
                        currLocation = pt;
                        break;
                    // move backward and store
                    case 'B':
                        f = QuatToVect(quatRot, lineLength, dir);
                        vectUp = QuatToVect(quatUp, 1, dir);
                        // Same as F but the segment goes against the heading; the heading itself
                        // is unchanged.
                        pt = currLocation - f;
                        geometryBaseBox = Create3DLine(currLocation, pt, c, lineThickness, vectUp);
                        model3DGroup.Children.Add(geometryBaseBox);
                        currLocation = pt;
                        break;
                    // move forward without drawing
                    case 'f':
                        // Moves the pen without adding geometry, so the next drawn segment starts
                        // after a gap.
                        f = QuatToVect(quatRot, lineLength, dir);
                        currLocation = currLocation + f;
                        break;
                    // move backward without drawing
                    case 'b':
                        f = QuatToVect(quatRot, lineLength,dir);
                        currLocation = currLocation - f;
                        break;
                    // +
                    case '+':
                        // The same rotation is applied to heading and up so that the up vector
                        // turns with the segment direction.
                        quatRot = quatRot * new Quaternion(relZRot, rotAngle);
                        quatUp = quatUp * new Quaternion(relZRot, rotAngle);
                        break;
                    // -
                    case '-':
                        quatRot = quatRot * new Quaternion(relZRot, -1 * rotAngle);
                        quatUp = quatUp * new Quaternion(relZRot, -1 * rotAngle);
                        break;
                    // >
                    case '>':
                        // Turns about the X reference axis, turning the heading out of the plane
                        // reached by + and - alone.
                        quatRot = quatRot * new Quaternion(relXRot, rotAngle);
                        quatUp = quatUp * new Quaternion(relXRot, rotAngle);
                        break;
                    // <
                    case '<':
                        quatRot = quatRot * new Quaternion(relXRot, -1 * rotAngle);
                        quatUp = quatUp * new Quaternion(relXRot, -1 * rotAngle);
                        break;
                    // {
                    case '{':
                        // Here heading and up get different angles: with rotAngle 30 the heading
                        // turns -30° about Y and up turns 30 - 330 = -300°.
                        quatRot = quatRot * new Quaternion(relYRot, -1 * rotAngle);
                        quatUp = quatUp * new Quaternion(relYRot, rotAngle - (360 - rotAngle));
                        break;
                    // }
                    case '}':
                        // rotAngle + (360 - rotAngle) is 360 for any angle, a full turn about Y
                        // for up, while the heading turns by rotAngle.
                        quatRot = quatRot * new Quaternion(relYRot, rotAngle);
                        quatUp = quatUp * new Quaternion(relYRot, rotAngle + (360 - rotAngle));
                        break;
                    // begin recursion
                    case '[':
                        // Point3D and Quaternion are structs passed by value, so the branch works
                        // on copies and its moves and turns don't carry back. The call returns the
                        // index just past the matching ']', and the decrement offsets the loop's
                        // increment.
                        i = DrawStringLow(i + 1, max, str, currLocation,
                            lineLength, lineThickness, rotAngle, quatRot, quatUp);
                        i--;
                        break;
                    // end recursion
                    case ']':
                        // Returns the index after ']' to the '[' caller; at the top level this
                        // stops the walk, so anything after an unmatched ']' is not drawn.
                        return i + 1;
                    default:
                        break;
                }

            }
            //**************************************************************
            return i + 1;
        }

        private void DrawString()
        {
            Point3D currLocation = new Point3D(0, 0, 0);
            double dLineLength;
            double dAngle, dInitialAngle, dLineThickness;
            Quaternion quatRot = Quaternion.Identity;
            // Up starts a quarter turn about Z from the heading: with initial angle 0 the heading
            // is (1,0,0) and up is (0,1,0).
            Quaternion quatUp = new Quaternion(new Vector3D(0, 0, 1), 90);
            Vector3D vectUp = new Vector3D(0, 0, 1);

            // A field that does not parse under the current culture leaves its value at 0.
            double.TryParse(TextBoxLineLength.Text, out dLineLength);
            double.TryParse(TextboxInitialAngle.Text, out dInitialAngle);
            double.TryParse(TextboxAngle.Text, out dAngle);
            double.TryParse(TextBoxLineThickness.Text, out dLineThickness);

            // The initial angle turns both heading and up about Z; 90 sends the first F along +Y.
            quatRot = quatRot * new Quaternion(vectUp, dInitialAngle);
            quatUp = quatUp * new Quaternion(vectUp, dInitialAngle);

            // Rebuilds drawString from the current text boxes before it is read.
            MakeString();
            string str = drawString.ToString();
            DrawStringLow(0, str.Length, str, currLocation, dLineLength, dLineThickness, dAngle, quatRot, quatUp);
            // Reattaching the same transformGroup keeps any rotation and translation the user
            // applied before the redraw.
            baseModel.Transform = transformGroup;
            baseModel.Content = model3DGroup;
        }
        private void MakeString()
        {
            int k, j, j2;
            int jMax;
            bool flag = false;
            StringBuilder sb;
            string str;
            // Rules are split only on CR-LF pairs and blank lines are dropped; each rule is one
            // character to match, one separator character, then its replacement.
            string[] rulesSplit = TextboxRules.Text.Split(new string[] { "\r\n" },
                StringSplitOptions.RemoveEmptyEntries);
            string[] commands;

            // A non-numeric iteration count becomes 0, which leaves just the axiom.
            Int32.TryParse(TextboxIterations.Text, out jMax);
            drawString = new StringBuilder();
            // Without at least one rule or with an empty axiom, no expansion happens and
            // drawString stays empty.
            if ((rulesSplit.Length > 0) && (TextboxAxiom.Text.Length > 0))
            {
                drawString.Append(TextboxAxiom.Text);
                for (j = 0; j < jMax; j++)
                {
                    sb = new StringBuilder();
                    j2 = drawString.Length;
                    //for each iteration, go through all the rules to find replacement
                    for (int i = 0; i < j2; i++)
                    {
                        flag = false;
                        for (k = 0; k < rulesSplit.Length; k++)
                        {
                            // The first rule whose first character matches wins; matching is exact
                            // and case-sensitive.
                            str = rulesSplit[k].Trim();
                            if ((str.Length > 0) && drawString[i] == str[0])
                            {
                                // Skipping two characters drops the matched character and the
                                // separator: "F=F+F" turns axiom "F" into "F+F" after one pass and
                                // "F+F+F+F" after two, and a rule "X=" deletes X.
                                sb.Append(str.Substring(2));
                                flag = true;
                                break;
                            }
                        }
                        // Characters that match no rule, such as + or [, are copied unchanged.
                        if (!flag)
                            sb.Append(drawString[i]);
                    }
                    drawString = sb;                    
                }
            }
            // Each command line swaps every occurrence of its first character for its third.
            // Commands run in order, so "X F" followed by "F f" turns X into f as well.
            commands = TextboxCommands.Text.Split(new string[] { "\r\n" },
                StringSplitOptions.RemoveEmptyEntries);
            if (commands.Length > 0)
            {
                for (k = 0; k < commands.Length; k++)
                {
                    str = commands[k].Trim();
                    if (str.Length > 0)
                    {
                        char a = str[0];
                        char b = str[2];
                        drawString.Replace(a, b);
                    }
                }
            }
        }
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Writes a single pattern element with one child per numeric field, followed by one
            // rule or command element for each non-blank line; the text is stored exactly as
            // typed.
            XmlDocument doc = new XmlDocument();
            XmlNode patternNode = doc.CreateElement("pattern");
            doc.AppendChild(patternNode);
            XmlNode tempNode = doc.CreateElement("axiom");
            tempNode.InnerText = TextboxAxiom.Text;
            patternNode.AppendChild(tempNode);
            tempNode = doc.CreateElement("initialAngle");
            tempNode.InnerText = TextboxInitialAngle.Text;
            patternNode.AppendChild(tempNode);
            tempNode = doc.CreateElement("angle");
            tempNode.InnerText = TextboxAngle.Text;
            patternNode.AppendChild(tempNode);
            tempNode = doc.CreateElement("lineLength");
            tempNode.InnerText = TextBoxLineLength.Text;
            patternNode.AppendChild(tempNode);
            tempNode = doc.CreateElement("lineThickness");
            tempNode.InnerText = TextBoxLineThickness.Text;
            patternNode.AppendChild(tempNode);
            tempNode = doc.CreateElement("iterations");
            tempNode.InnerText = TextboxIterations.Text;
            patternNode.AppendChild(tempNode);


            string[] rules = TextboxRules.Text.Split(new string[] { "\r\n" },
                StringSplitOptions.RemoveEmptyEntries);

            foreach (string rule in rules)
            {
                tempNode = doc.CreateElement("rule");
                tempNode.InnerText = rule;
                patternNode.AppendChild(tempNode);
            }

            string[] commands = TextboxCommands.Text.Split(new string[] { "\r\n" },
                StringSplitOptions.RemoveEmptyEntries);

            foreach (string command in commands)
            {
                tempNode = doc.CreateElement("command");
                tempNode.InnerText = command;
                patternNode.AppendChild(tempNode);
            }

            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.Filter = "xml files (*.xml)|*.xml|text files (*.txt)|*.txt|all files(*.*)|*.*";
            saveFileDialog1.FilterIndex = 0;
            // ShowDialog returns a nullable bool, so comparing with true treats a cancelled dialog
            // as no save.
            if (saveFileDialog1.ShowDialog() == true)
            {
                doc.Save(saveFileDialog1.FileName);
            }
        }

        private void ButtonLoad_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            openFileDialog1.Filter = "xml files (*.xml)|*.xml|text files (*.txt)|*.txt|all files(*.*)|*.*";
            openFileDialog1.FilterIndex = 0;
            XmlNode node;

            if (openFileDialog1.ShowDialog() == true)
            {                
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // With no resolver set, the load does not fetch external DTDs or entities
                        // referenced by the file.
                        doc.XmlResolver = null;
                        doc.Load(openFileDialog1.FileName);
                        node = doc.SelectSingleNode("/pattern");
                        // A file without a pattern root is rejected before any field changes.
                        if (node == null)
                        {
                            MessageBox.Show("Root node: pattern not found. likely not a pattern file.");
                            return;
                        }
                        // Each missing element leaves its text box as it was.
                        node = doc.SelectSingleNode("pattern/axiom");
                        if (node != null)
                        {
                            TextboxAxiom.Text = node.InnerText;
                        }
                        node = doc.SelectSingleNode("pattern/initialAngle");
                        if (node != null)
                        {
                            TextboxInitialAngle.Text = node.InnerText;
                        }
                        node = doc.SelectSingleNode("pattern/angle");
                        if (node != null)
                        {
                            TextboxAngle.Text = node.InnerText;
                        }
                        node = doc.SelectSingleNode("pattern/lineLength");
                        if (node != null)
                        {
                            TextBoxLineLength.Text = node.InnerText;
                        }
                        node = doc.SelectSingleNode("pattern/lineThickness");
                        if (node != null)
                        {
                            TextBoxLineThickness.Text = node.InnerText;
                        }
                        node = doc.SelectSingleNode("pattern/iterations");
                        if (node != null)
                        {
                            TextboxIterations.Text = node.InnerText;
                        }

                        XmlNodeList nodes = doc.SelectNodes("pattern/rule");
                        // The rule and command boxes are always cleared and refilled, each line
                        // ending in CR-LF to match the split in MakeString. Loading does not
                        // redraw; Go does.
                        TextboxRules.Clear();
                        foreach (XmlNode ruleNode in nodes)
                        {
                             TextboxRules.AppendText(ruleNode.InnerText + "\r\n");
                        }

                        nodes = doc.SelectNodes("pattern/command");
                        TextboxCommands.Clear();
                        foreach (XmlNode commandNode in nodes)
                        {
                            TextboxCommands.AppendText(commandNode.InnerText + "\r\n");
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error in parsing or reading shows a message, but fields already
                        // filled before the error keep their new values.
                        MessageBox.Show("Error: " + ex.Message);
                    }


            }
        }
        private void ButtonGo_Click(object sender, RoutedEventArgs e)
        {
            // Detaching the content first lets the group and viewport be rebuilt before DrawString
            // attaches them again.
            baseModel.Transform = null;
            baseModel.Content = null;
            model3DGroup.Children.Clear();
            // The viewport is emptied and refilled with just the light and the drawing.
            viewport3D.Children.Clear();
            viewport3D.Children.Add(modelVisual3DLight);
            viewport3D.Children.Add(baseModel);
            DrawString();
        }
        private void MouseWheel_GridDraw(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Mouse wheels usually report 120 per notch, so one notch moves the camera 1.2 units,
            // or 9.6 with Shift.
            double dd = 100;
            //shift => faster camera movement
            if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift)
                || Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                dd/= 8;
            // A positive delta lowers Z, moving the camera back along its +Z look direction and
            // away from the drawing.
            camera.Position = new Point3D(camera.Position.X,
                camera.Position.Y, camera.Position.Z - e.Delta / dd);
        }

        private void ButtonResetCamera_Click(object sender, RoutedEventArgs e)
        {
            // Only Z ever changes on the camera, so restoring it and dropping every accumulated
            // mouse transform returns to the starting view.
            camera.Position = new Point3D(0, 0, defCameraZ);            
            transformGroup.Children.Clear();
        }

        private void GridDraw_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // From now on, mouse moves rotate the drawing until the left button is released.
            currState = state.rotate;
            mX = e.GetPosition(GridDraw).X;
            mY = e.GetPosition(GridDraw).Y;
        }

        private void GridDraw_LeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            currState = state.none;
        }

        private void GridDraw_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (currState == state.rotate)
            {
                // The drag distance in pixels is used directly as degrees, so a 10-pixel drag
                // turns 10 degrees, or 40 with Shift.
                double xDiff = mX - e.GetPosition(GridDraw).X;
                double yDiff = mY - e.GetPosition(GridDraw).Y;
                // shift => faster
                if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift)
                || Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                {
                    xDiff *= 4;
                    yDiff *= 4;
                }
                if (Math.Abs(xDiff) > smallD)
                {
                    // Horizontal drags turn the model about Z, the camera's look axis, and
                    // vertical drags turn it about X.
                    RotateTransform3D rotate = new RotateTransform3D(new AxisAngleRotation3D(
                          new Vector3D(0, 0, 1), xDiff));
                    // A new transform is added per move rather than updating an existing one, so
                    // the group grows for the whole drag.
                    transformGroup.Children.Add(rotate);
                }
                if (Math.Abs(yDiff) > smallD)
                {
                    RotateTransform3D rotate = new RotateTransform3D(new AxisAngleRotation3D(
                          new Vector3D(1, 0, 0), yDiff));
                    transformGroup.Children.Add(rotate);
                }
                // Resetting the anchor makes each step relative to the previous move event, not to
                // where the drag began.
                mX = e.GetPosition(GridDraw).X;
                mY = e.GetPosition(GridDraw).Y;
            }
            else if (currState == state.translate)
            {
                double xDiff;
                double yDiff;
                double sens = translateSensitivity;
                // shift => faster 
                if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift)
                || Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                    sens /= 4;
                // Pixels are divided by the sensitivity: an 80-pixel drag moves 2 units, or 8 with
                // Shift, since Shift lowers the divisor to 10.
                xDiff = (mX - e.GetPosition(GridDraw).X) / sens;
                yDiff = (mY - e.GetPosition(GridDraw).Y) / sens;                
                if (Math.Abs(xDiff) > smallD)
                {
                    // Translations added after earlier rotations act along the fixed X and Y axes,
                    // not along the model's rotated axes.
                    TranslateTransform3D translate = new TranslateTransform3D(xDiff, 0, 0);
                    transformGroup.Children.Add(translate);
                }
                if (Math.Abs(yDiff) > smallD)
                {
                    TranslateTransform3D translate = new TranslateTransform3D(0, yDiff, 0);
                    transformGroup.Children.Add(translate);
                }
                mX = e.GetPosition(GridDraw).X;
                mY = e.GetPosition(GridDraw).Y;
            }
        }

        private void GridDraw_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // From now on, mouse moves translate the drawing until the right button is released.
            currState = state.translate;
            mX = e.GetPosition(GridDraw).X;
            mY = e.GetPosition(GridDraw).Y;
        }        

        private void GridDraw_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing either button ends any drag, even if the other button is still held.
            currState = state.none;
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window is modal, so the main window waits until it closes.
            lsystemHelp helpWindow = new lsystemHelp();
            helpWindow.ShowDialog();
        }
    }
}
