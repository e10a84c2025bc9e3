/*
 * Opens MainForm on a small ethene file and checks the window title, the atom list and, through
 * the 3D view, the bond lists that are built for each atom. The assembly attribute turns off
 * parallel runs for every test class. These tests share fixed file names in the temp folder, the
 * static element table and the application's set of open forms.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Two carbons and one hydrogen. The binding between atoms 0 and 1 is listed twice, which
        /// gives a double bond.
        /// </summary>
        const string Ethene = "<formula><atom i='0' p='6' m='12' c='0' x='0' y='0'/><atom i='1' p='6' m='12' c='0' x='100' y='0'/>"
            + "<atom i='2' p='1' m='1' c='0' x='-50' y='80'/><binding a='0' b='1'/><binding a='0' b='1'/><binding a='0' b='2'/></formula>";

        /// <summary>
        /// Writes the XML to a fixed name in the temp folder, overwriting any earlier file, and
        /// hands that path to the MainForm constructor, which loads it. Callers dispose the form.
        /// </summary>
        internal static MainForm Open(string name = "ethene.xml", string xml = Ethene)
        {
            string file = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(file, xml);
            return new MainForm(file);
        }

        [Fact]
        public void LoadsTheFileGivenAtStart()
        {
            using (MainForm form = Open())
            {
                Assert.Equal("Program - ethene.xml", form.Text);
                ListBox list = form.Controls.OfType<ListBox>().Single();
                // Each list item shows the element symbol and the atom's x, y position, in file
                // order.
                Assert.Equal(new object[] { "C (0, 0)", "C (100, 0)", "H (-50, 80)" }, list.Items.Cast<object>().ToArray());
            }
        }

        [Fact]
        public void View3DListsTheOtherEndOfEachBondOncePerBondOrder()
        {
            using (MainForm form = Open())
            {
                ListBox list = form.Controls.OfType<ListBox>().Single();
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetSelected(i, true);
                Atom[] atoms = form.Controls.OfType<PropertyGrid>().Single().SelectedObjects.Cast<Atom>().ToArray();
                Assert.Equal(3, atoms.Length);
                Assert.All(atoms, a => Assert.True(a.Selected));

                View3D view3D = View3DTests.Open(form);
                // Atom 0 lists atom 1 twice, once per bond order, and then atom 2. The other atoms
                // list their partners in the same way.
                Assert.Equal(new[] { atoms[1], atoms[1], atoms[2] }, atoms[0].tmpBoundAtoms);
                Assert.Equal(new[] { atoms[0], atoms[0] }, atoms[1].tmpBoundAtoms);
                Assert.Equal(new[] { atoms[0] }, atoms[2].tmpBoundAtoms);
                View3DTests.Close(form, view3D);
            }
        }
    }
}
