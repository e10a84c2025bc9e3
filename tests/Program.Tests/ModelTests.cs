/*
 * Tests the 2D model types Formula, Atom and Connection, their XML round trip, and one step of the
 * 3D layout in Formula3D. Load parses XML text through an XPathDocument into a new Formula. Save
 * writes a Formula through an XmlWriter into a string, so a saved formula can be loaded again and
 * compared with the original.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Microsoft.DirectX;
using Xunit;

namespace Program.Tests
{
    public class ModelTests
    {
        static Formula Load(string xml)
        {
            Formula f = new Formula();
            f.LoadFromXml(new XPathDocument(new StringReader(xml)));
            return f;
        }

        /// <summary>
        /// Setting the electron count equal to the proton count gives the atom a charge of 0.
        /// </summary>
        static Atom NewAtom(int protons, float x)
        {
            Atom a = new Atom();
            a.ProtonCount = protons;
            a.ElectronCount = protons;
            a.X = x;
            return a;
        }

        [Fact]
        public void BadBindingIsDroppedAndTheRestOfTheFileLoads()
        {
            // The first binding names an atom 7 that does not exist, and the second has no b. Both
            // are dropped, the atom after them still loads, and the last binding remains as the
            // only bond, from atom 0 to atom 1.
            Formula f = Load("<formula><atom i='0' p='6' m='12' c='0' x='0' y='0'/><atom i='1' p='8' m='16' c='0' x='1' y='0'/>"
                + "<binding a='0' b='7'/><atom i='2' p='1' m='1' c='0' x='2' y='0'/><binding a='0'/><binding a='0' b='1'/></formula>");
            Assert.Equal(3, f.Atoms.Count);
            Assert.Same(f.Atoms[1], Assert.Single(f.Connections).A2);
        }

        [Fact]
        public void RepeatedBindingsRaiseTheBondOrderAndAtomsOutsideTheTableAreDroppedWithTheirBindings()
        {
            // Atoms with p = 0 and p = 99 fall outside the 55-entry table, so they are dropped
            // together with their bindings. The bindings 0-1 and 1-0 name the same pair, so they
            // add up to one bond of order 2.
            Formula f = Load("<formula><atom i='0' p='6' m='12' c='0' x='0' y='0'/><atom i='1' p='8' m='16' c='0' x='1' y='0'/>"
                + "<atom i='2' p='0' m='0' c='0' x='2' y='0'/><atom i='3' p='99' m='200' c='0' x='3' y='0'/>"
                + "<binding a='0' b='1'/><binding a='1' b='0'/><binding a='0' b='2'/><binding a='3' b='1'/></formula>");
            Assert.Equal(2, f.Atoms.Count);
            Assert.Single(f.Connections);
            Assert.Equal(2, f.Connections[0].Count);
            // Saving and loading again still gives 2 atoms, so the dropped atoms are not written
            // back.
            Assert.Equal(2, Load(Save(f, false)).Atoms.Count);
        }

        [Fact]
        public void SaveThenLoadGivesBackAtomsAndBondsOrOnlyTheSelection()
        {
            Formula f = new Formula();
            Atom c = NewAtom(6, 1.5f), o = NewAtom(8, 100), h = NewAtom(1, -50);
            c.Neutrons = 7;
            c.Y = -2.25f;
            o.ElectricCharge = -1;
            f.Atoms.AddRange(new[] { c, o, h });
            f.Connections.Add(new Connection { A1 = c, A2 = o, Count = 2 });
            f.Connections.Add(new Connection { A1 = c, A2 = h });

            Formula all = Load(Save(f, false));
            Assert.Equal(3, all.Atoms.Count);
            Atom c2 = all.Atoms[0], o2 = all.Atoms[1];
            // Protons plus neutrons read back as 6 + 7 = 13, and the carbon's charge stays 0.
            Assert.Equal(new[] { 6, 13, 0 }, new[] { c2.Protons, c2.Protons + c2.Neutrons, c2.ElectricCharge });
            Assert.Equal(1.5f, c2.X);
            Assert.Equal(-2.25f, c2.Y);
            Assert.Equal(-1, o2.ElectricCharge);
            Assert.Equal(2, all.Connections[0].Count);
            Assert.Same(o2, all.Connections[0].A2);
            // The second bond was added without setting Count and reads back with order 1.
            Assert.Equal(1, all.Connections[1].Count);

            o.Selected = true;
            h.Selected = true;
            // Only the oxygen and hydrogen are written. Both bonds involve the unselected carbon,
            // so neither bond survives.
            Formula selection = Load(Save(f, true));
            Assert.Equal(new[] { 8, 1 }, new[] { selection.Atoms[0].Protons, selection.Atoms[1].Protons });
            Assert.Empty(selection.Connections);
        }

        static string Save(Formula f, bool selectedOnly)
        {
            StringBuilder sb = new StringBuilder();
            f.SaveToXml(XmlWriter.Create(sb), selectedOnly);
            return sb.ToString();
        }

        [Fact]
        public void AtomRules()
        {
            Atom a = new Atom();
            // Zero and the table length lie just outside the accepted range of 1 to
            // Elements.Length - 1.
            Assert.Throws<Exception>(() => a.ProtonCount = 0);
            Assert.Throws<Exception>(() => a.ProtonCount = Element.Elements.Length);
            a.ProtonCount = 6;
            a.ElectronCount = 8;
            // 6 protons and 8 electrons give a charge of 6 - 8 = -2.
            Assert.Equal(-2, a.ElectricCharge);
            // Switching to nitrogen by a lower-case symbol keeps the charge at -2, and the symbol
            // reads back as "N".
            a.Element = "n";
            Assert.Equal(7, a.Protons);
            Assert.Equal(-2, a.ElectricCharge);
            Assert.Equal("N", a.Element);
            a.ElectronCount = 11;
            // 11 electrons give 1 outer electron and 10 give none, so a count of 10 counts as a
            // full shell.
            Assert.Equal(1, a.OuterElectrons);
            a.ElectronCount = 10;
            Assert.Equal(0, a.OuterElectrons);
        }

        [Fact]
        public void ApproximationStepPullsAConstraintTowardItsDistanceAndCentresTheLayout()
        {
            Formula3D f = new Formula3D();
            Atom3D a = new Atom3D("C", new Vector3(10, 0, 0));
            Atom3D b = new Atom3D("C", new Vector3(13, 0, 0));
            f.Atoms.Add(a);
            f.Atoms.Add(b);
            f.Constraints.Add(new Constraint3D(a, b, 2));
            // The atoms start 3 apart with a target of 2. After one step they are 2.8 apart, which
            // closes 0.2 of the gap of 1.
            f.ApproximationStep(0);
            Assert.Equal(2.8f, (a.P - b.P).Length(), 4);
            // A zero-length sum means the pair's midpoint is now at the origin, not at x = 11.5
            // where it started.
            Assert.Equal(0f, (a.P + b.P).Length(), 4);

            // Two constrained atoms at the same place leave the others' positions numbers.
            Atom3D c = new Atom3D(), d = new Atom3D();
            f.Atoms.Add(c);
            f.Atoms.Add(d);
            f.Constraints.Add(new Constraint3D(c, d, 2));
            f.ApproximationStep(0);
            // Only atom a is checked. c and d start at the same default position, so there is no
            // direction between them.
            Assert.False(float.IsNaN(a.P.X));
        }
    }
}
