/*
 * Holds the 2D molecule model: atoms with particle counts and a position, and connections between
 * pairs of atoms with a bond count, gathered in a Formula. Atom's properties carry Category
 * attributes for a property grid, and several are derived, so the charge and element setters
 * rewrite electron and proton counts. Formula reads and writes a flat XML form in which atoms
 * carry an index and bindings refer to those indices, one binding element per unit of bond count.
 * Loading drops atoms whose proton count falls outside the element table, together with their
 * bindings.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;

namespace Program
{
    /// <summary>
    /// Public fields hold the raw state and the properties wrap them; only ProtonCount checks its
    /// value.
    /// </summary>
    public class Atom : System.ComponentModel.Component
    {
        public int Protons;
        public int Neutrons;
        public int Electrons;
        public Vector2 Position;
        public bool Selected;
        public List<Atom> tmpBoundAtoms = new List<Atom>();
        public Vector2 tmpMeasuredSize;

        [System.ComponentModel.Category("Position")]
        public float X { get { return Position.X; } set { Position.X = value; } }
        [System.ComponentModel.Category("Position")]
        public float Y { get { return Position.Y; } set { Position.Y = value; } }

        /// <summary>
        /// Accepts only indices of the element table other than the placeholder at 0, since the
        /// Element property reads the table at Protons; writing the field directly bypasses this
        /// check.
        /// </summary>
        [System.ComponentModel.Category("Atom")]
        public int ProtonCount
        {
            get { return Protons; }
            set
            {
                if (value <= 0) throw new Exception("The atomic number may not be <= 0.");
                if (value >= Program.Element.Elements.Length) throw new Exception("Element whith an atomomic number " + value + " not found in database.");
                Protons = value;
            }
        }
        [System.ComponentModel.Category("Atom")]
        public int NeutronCount { get { return Neutrons; } set { Neutrons = value; } }
        [System.ComponentModel.Category("Atom")]
        public int ElectronCount
        {
            get { return Electrons; }
            set
            {
                Electrons = value;
            }
        }
        /// <summary>
        /// Charge is not stored but is protons minus electrons; setting it changes Electrons, so
        /// Protons must be set first: 8 protons and charge -2 give 10 electrons.
        /// </summary>
        [System.ComponentModel.Category("Atom")]
        public int ElectricCharge
        {
            get { return Protons - Electrons; }
            set { Electrons = Protons - value; }
        }
        /// <summary>
        /// Reads the table entry at index Protons, so Protons must be in range. Setting looks the
        /// abbreviation up, throwing if it is unknown, and keeps the charge: 8 protons and 10
        /// electrons (charge -2) changed to a 16-proton element get 18 electrons. Neutrons are left
        /// as they were.
        /// </summary>
        [System.ComponentModel.Category("Atom")]
        public string Element
        {
            get
            {
                return Program.Element.Elements[Protons].Abbreviation;
            }
            set
            {
                int charge = ElectricCharge;
                Protons = Program.Element.FindByAbbreviation(value).Protons;
                ElectricCharge = charge;
            }
        }

        /// <summary>
        /// Removes a first shell of two, then whole shells of eight by repeated subtraction: 11
        /// electrons give 9 then 1, 10 give 8 then 0, and 0 or 1 electrons come back unchanged, as
        /// do negative counts.
        /// </summary>
        [System.ComponentModel.Category("Atom")]
        [System.ComponentModel.Browsable(true)]
        public int OuterElectrons
        {
            get
            {
                int ret = Electrons;
                if (ret >= 2) ret -= 2;
                while (ret >= 8) ret -= 8;
                return ret;
            }
        }
    }
    /// <summary>
    /// Count is the bond multiplicity; loading merges repeated bindings into it and saving writes
    /// one binding element per unit.
    /// </summary>
    public class Connection
    {
        public Atom A1, A2;
        public int Count = 1;
    }

    public class Formula : System.ComponentModel.Component
    {
        public List<Atom> Atoms = new List<Atom>();
        public List<Connection> Connections = new List<Connection>();

        /// <summary>
        /// Clears the formula first, then walks the children of the document element one by one.
        /// Atoms are kept by index until the end, so a binding can only refer to atoms that come
        /// before it in the file. A non-numeric attribute makes ValueAsInt or ValueAsDouble throw,
        /// ending the load with Connections possibly partly filled and Atoms still empty, since
        /// atoms are copied in only at the end.
        /// </summary>
        public void LoadFromXml(System.Xml.XPath.XPathDocument d)
        {
            System.Xml.XPath.XPathNavigator n = d.CreateNavigator();
            Atoms.Clear();
            Connections.Clear();
            // Sorted by index, so Atoms ends up in index order rather than in file order.
            SortedDictionary<int, Atom> atomsByIndex = new SortedDictionary<int, Atom>();
            // One past the largest index seen; atoms without an i attribute take it, so indices 5,
            // none, none become 5, 6, 7.
            int nextIndex = 0;

            if (n != null)
            {
                // Moves to the first child of the root, then to that node's first child; if either
                // move fails, the file is logged as invalid and nothing is loaded.
                if (n.MoveToFirstChild())
                {
                    if (n.MoveToFirstChild())
                    {
                        do
                        {
                            switch (n.Name)
                            {
                                case "atom":
                                    {
                                        Core.LogLine("atom found");
                                        Atom a = new Atom();

                                        //protons
                                        if (n.MoveToAttribute("p", ""))
                                        {
                                            a.Protons = n.ValueAsInt;
                                            n.MoveToParent();
                                        }
                                        else Core.LogLine("format error: attribute p not found");

                                        //charge, attribute "c"
                                        if (n.MoveToAttribute("c", ""))
                                        {
                                            // Charge is turned into electrons using the protons
                                            // read just above, so p must be read before c; a
                                            // missing p leaves Protons at 0, and a missing c
                                            // leaves Electrons at 0.
                                            a.ElectricCharge = n.ValueAsInt;
                                            n.MoveToParent();
                                        }
                                        else Core.LogLine("format error: attribute c not found");

                                        //X
                                        if (n.MoveToAttribute("x", ""))
                                        {
                                            a.Position.X = (float)n.ValueAsDouble;
                                            n.MoveToParent();
                                        }
                                        else Core.LogLine("format error: attribute x not found");

                                        //Y
                                        if (n.MoveToAttribute("y", ""))
                                        {
                                            a.Position.Y = (float)n.ValueAsDouble;
                                            n.MoveToParent();
                                        }
                                        else Core.LogLine("format error: attribute y not found");

                                        //Mass Loading attribute "m"
                                        if (n.MoveToAttribute("m", ""))
                                        {
                                            // The file stores mass, and neutrons are derived from
                                            // it, which again needs p to be read first.
                                            a.Neutrons = n.ValueAsInt - a.Protons;
                                            n.MoveToParent();
                                        }
                                        else Core.LogLine("format error: attribute m not found");

                                        //Index XML-File
                                        int i;
                                        if (n.MoveToAttribute("i", ""))
                                        {
                                            i = n.ValueAsInt;
                                            n.MoveToParent();
                                        }
                                        else i = nextIndex;

                                        if (i < 0)
                                        {
                                            Core.LogLine("format error: invalid index");
                                            // continue inside the do-while still advances to the
                                            // next sibling, as the navigator is back on the atom
                                            // element here.
                                            continue;
                                        }
                                        if (i >= nextIndex)
                                            nextIndex = i + 1;

                                        // A repeated index replaces the earlier atom in the map.
                                        atomsByIndex[i] = a;
                                    }
                                    break;
                                case "binding":
                                    {
                                        Core.LogLine("binding found");
                                        Connection con = new Connection();
                                        //A-index
                                        if (n.MoveToAttribute("a", ""))
                                        {
                                            // A binding naming an unknown index, or lacking a or
                                            // b, is dropped; the navigator goes back to the
                                            // binding before continue.
                                            if (atomsByIndex.TryGetValue(n.ValueAsInt, out con.A1))
                                            {
                                            }
                                            else
                                            {
                                                Core.LogLine("format error: invalid index");
                                                n.MoveToParent();
                                                continue;
                                            }

                                            n.MoveToParent();
                                        }
                                        else { Core.LogLine("format error: attribute a not found"); continue; }

                                        //B-index
                                        if (n.MoveToAttribute("b", ""))
                                        {
                                            if (atomsByIndex.TryGetValue(n.ValueAsInt, out con.A2))
                                            {
                                            }
                                            else
                                            {
                                                Core.LogLine("format error: invalid index");
                                                n.MoveToParent();
                                                continue;
                                            }

                                            n.MoveToParent();
                                        }
                                        else { Core.LogLine("format error: attribute b not found"); continue; }

                                        // Bindings between the same two atoms, in either order,
                                        // raise the Count of the first matching connection instead
                                        // of adding one; bindings a=0 b=1, a=1 b=0 and a=0 b=1
                                        // make one connection with Count 3.
                                        bool exists = false;
                                        foreach (Connection c in Connections)
                                        {
                                            if ((c.A1 == con.A1 && c.A2 == con.A2) || (c.A2 == con.A1 && c.A1 == con.A2))
                                            {
                                                c.Count++;
                                                exists = true;
                                                break;
                                            }
                                        }
                                        if (exists) continue;

                                        Connections.Add(con);
                                    }
                                    break;
                                default:
                                    Core.LogLine("unknown element " + n.Name);
                                    break;
                            }
                        } while (n.MoveToNext());
                    }
                    else Core.LogLine("invalid file format");
                }
                else Core.LogLine("invalid file format");
            }
            else Core.LogLine("invalid file format");
            // Atoms whose proton count is not in the element table are removed after loading,
            // together with the bindings that reference them.
            foreach (Atom loadedAtom in atomsByIndex.Values)
                Atoms.Add(loadedAtom);
            {
                //correct Atoms with protons<=0 or beyond the element table
                for (int i = 0; i < Atoms.Count; i++)
                {
                    Atom a = Atoms[i];
                    if (a.Protons <= 0 || a.Protons >= Program.Element.Elements.Length)
                    {
                        // Stepping i back after RemoveAt keeps the next atom, now at index i, from
                        // being skipped.
                        Atoms.RemoveAt(i); i--;
                        Connections.RemoveAll(c => c.A1 == a || c.A2 == a);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the file with DTD processing ignored and no XmlResolver, so no DTD or external
        /// entity is fetched. Any exception, including number-format errors from the navigator
        /// overload, is caught here and reported in a message box, not rethrown.
        /// </summary>
        public void LoadFromXml(string file_name)
        {
            try
            {
                Core.LogLine("loading xml file " + file_name);
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                settings.XmlResolver = null;
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(file_name, settings))
                {
                    LoadFromXml(new System.Xml.XPath.XPathDocument(reader));
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Could not load \"" + file_name + "\"\nInvalid file type.", "Chemitorium", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Each atom's i is its position in Atoms, so with selected_only the indices can have gaps,
        /// which the loader accepts. With selected_only a connection is written only when both ends
        /// are selected, so pos holds both of its ends. The writer is closed at the end.
        /// </summary>
        public void SaveToXml(System.Xml.XmlWriter w, bool selected_only)
        {
            w.WriteStartDocument();
            w.WriteStartElement("formula");
            Dictionary<Atom, int> pos = new Dictionary<Atom, int>();
            for (int i = 0; i < Atoms.Count; i++)
            {
                Atom a = Atoms[i];
                if (selected_only && !a.Selected) continue;
                pos.Add(a, i);
                w.WriteStartElement("atom");
                w.WriteAttributeString("i", i.ToString());
                w.WriteAttributeString("p", a.Protons.ToString());
                // Mass is written as protons plus neutrons, the inverse of how the loader handles
                // m.
                w.WriteAttributeString("m", (a.Neutrons + a.Protons).ToString());
                w.WriteAttributeString("c", a.ElectricCharge.ToString());
                // Coordinates are formatted with the current culture.
                w.WriteAttributeString("x", a.Position.X.ToString());
                w.WriteAttributeString("y", a.Position.Y.ToString());
                w.WriteEndElement();
            }
            foreach (Connection c in Connections)
            {
                if (selected_only && !(c.A1.Selected && c.A2.Selected)) continue;
                int p1 = pos[c.A1];
                int p2 = pos[c.A2];
                // One binding element per unit of Count; the loader merges them back into one
                // connection.
                for (int i = 0; i < c.Count; i++)
                {
                    w.WriteStartElement("binding");
                    w.WriteAttributeString("a", p1.ToString());
                    w.WriteAttributeString("b", p2.ToString());
                    w.WriteEndElement();
                }
            }
            w.WriteEndElement();
            w.WriteEndDocument();
            w.Close();
        }

        /// <summary>
        /// Saves every atom and connection, whatever is selected.
        /// </summary>
        public void SaveToXml(string file_name)
        {
            using (System.Xml.XmlWriter w = System.Xml.XmlWriter.Create(file_name))
                SaveToXml(w, false);
        }
    }
}
