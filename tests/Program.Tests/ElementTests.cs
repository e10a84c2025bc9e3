/*
 * Checks the shipped element table, Element.Elements, which is indexed by atomic number, and the
 * two lookups Find and FindByAbbreviation, including the message they throw when nothing matches.
 * The second test swaps the shared static table for a copy with an empty slot at the end. It
 * restores the table in a finally block, so later tests see the table as it was.
 */
using System;
using System.Drawing;
using Xunit;

namespace Program.Tests
{
    public class ElementTests
    {
        [Fact]
        public void ShippedTableHoldsEachElementAtItsAtomicNumber()
        {
            // The table has 55 entries and the loop starts at 1, so slot 0 is never checked;
            // atomic numbers 1 to 54 each sit at their own index.
            Assert.Equal(55, Element.Elements.Length);
            for (int i = 1; i < Element.Elements.Length; i++)
                Assert.Equal(i, Element.Elements[i].Protons);
            Element c = Element.Elements[6];
            Assert.Equal("C", c.Abbreviation);
            Assert.Equal("Carbon", c.Name);
            Assert.Equal(12.011, c.Mass, 3);
            Assert.Equal(2.55, c.EN, 3);
            Assert.Equal(76, c.Radius);
            Assert.Equal(14, c.Group);
            Assert.Equal(2, c.Row);
            Assert.Equal(Color.DimGray, c.Color);
            // A line without a colour name gets gray.
            Assert.Equal(Color.Gray, Element.Elements[22].Color);
        }

        [Fact]
        public void FindTriesSymbolThenNameThenNamePrefix()
        {
            // "b" is boron's symbol and also a prefix of beryllium, which comes first.
            Assert.Equal(5, Element.Find("b").Protons);
            Assert.Equal(8, Element.Find("OXYGEN").Protons);
            // "sod" matches no symbol and no full name, so only the name-prefix step finds sodium.
            Assert.Equal(11, Element.Find("sod").Protons);
            Exception e = Assert.Throws<Exception>(() => Element.Find("Unobtainium"));
            Assert.Equal("Element nicht gefunden", e.Message);

            // A table read from a resource that ends in a newline has an empty last entry.
            Element[] table = Element.Elements;
            // Copying into an array one entry longer leaves the last slot null. Find must step
            // over it both when it finds a match and when it finds none.
            Element.Elements = new Element[table.Length + 1];
            table.CopyTo(Element.Elements, 0);
            try
            {
                Assert.Equal(8, Element.Find("Oxygen").Protons);
                Assert.Equal("Element nicht gefunden", Assert.Throws<Exception>(() => Element.Find("Unobtainium")).Message);
            }
            finally
            {
                // The original table goes back even if an assertion failed, since other tests read
                // the same static field.
                Element.Elements = table;
            }
        }

        [Fact]
        public void FindByAbbreviationMatchesSymbolsOnly()
        {
            Assert.Equal(26, Element.FindByAbbreviation("fe").Protons);
            // A full element name is not a symbol, so this lookup rejects it with the same message
            // that Find uses.
            Exception e = Assert.Throws<Exception>(() => Element.FindByAbbreviation("Iron"));
            Assert.Equal("Element nicht gefunden", e.Message);
        }
    }
}
