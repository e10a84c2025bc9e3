/*
 * Loads a table of chemical elements once, in the static constructor, from an embedded text
 * resource, and offers lookups over it. Each resource line becomes one Element at index line+1,
 * with index 0 kept as a placeholder. Find and FindByAbbreviation scan that shared array in order
 * and throw when nothing matches.
 */
using System;
using System.Drawing;

namespace Program
{
    public struct Element
    {
        public string Name;
        public int Protons;
        public double Neutrons;
        public string Abbreviation;
        public double EN;
        public double Radius;
        public Color Color;
        public int Group;
        public int Row;
        /// <summary>
        /// Mass is not stored: it is Protons plus Neutrons, and setting it derives Neutrons, so
        /// Protons must already be set; Protons 6 and Mass 12.011 give Neutrons 6.011.
        /// </summary>
        public double Mass
        {
            get { return Neutrons + Protons; }
            set { Neutrons = value - Protons; }
        }
        /// <summary>
        /// Filled by the static constructor, and indexed elsewhere by proton count; it stays empty
        /// if loading fails before the array is allocated.
        /// </summary>
        public static Element[] Elements;

        public override string ToString()
        {
            return Abbreviation + " - " + Name;
        }
        /// <summary>
        /// Scans every entry including the placeholder at index 0, so "#0" returns it; the
        /// comparison ignores case.
        /// </summary>
        public static Element FindByAbbreviation(string a)
        {
            foreach (Element e in Elements)
            {
                if (string.Equals(e.Abbreviation, a, StringComparison.OrdinalIgnoreCase))
                    return e;
            }
            throw new Exception("Element nicht gefunden");
        }
        /// <summary>
        /// Tries three passes in turn: abbreviation, exact name, then name prefix, each ignoring
        /// case and returning the first hit in table order, so a prefix shared by several names
        /// returns the earliest entry.
        /// </summary>
        public static Element Find(string s)
        {
            {
                foreach (Element e in Elements)
                {
                    if (string.Equals(e.Abbreviation, s, StringComparison.OrdinalIgnoreCase))
                        return e;
                }
                // Starts at 1 because entry 0 is a placeholder with no name; a short or empty line
                // of the resource also leaves an entry with no name, which never matches.
                for (int i = 1; i < Elements.Length; i++)
                {
                    Element e = Elements[i];
                    if (string.Equals(e.Name, s, StringComparison.OrdinalIgnoreCase))
                        return e;
                }
            }
            {
                for (int i = 1; i < Elements.Length; i++)
                {
                    Element e = Elements[i];
                    if (e.Name != null && e.Name.StartsWith(s, StringComparison.OrdinalIgnoreCase))
                        return e;
                }
            }
            throw new Exception("Element nicht gefunden");
        }
        static Element()
        {
            Elements = new Element[0];
            try
            {
                Core.LogLine("Parsing Config/Elements.txt");
                // Lines are split on \n only, so a trailing \r stays on the last field; int.Parse
                // accepts it as trailing white space, and the colour name is trimmed before use.
                string[] s = System.Text.RegularExpressions.Regex.Split(Properties.Resources.Elements, "\n");
                // One slot more than there are lines, for the placeholder; a trailing newline
                // gives an empty last line, which leaves a nameless entry and logs a parse
                // failure.
                Elements = new Element[s.Length + 1];
                Elements[0] = new Element();
                Elements[0].Abbreviation = "#0";
                for (int i = 0; i < s.Length; i++)
                {
                    string[] split = s[i].Split(" \t\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    Elements[i + 1] = new Element();
                    // A line with fewer than eight fields leaves its entry at default values
                    // instead of dropping it, so every later entry keeps its index.
                    if (split.Length > 7)
                    {
                        Elements[i + 1].Protons = int.Parse(split[0]);
                        // Must come after Protons, because the Mass setter subtracts Protons to
                        // get Neutrons.
                        Elements[i + 1].Mass = double.Parse(split[1]);
                        Elements[i + 1].Abbreviation = split[2];
                        Elements[i + 1].Name = split[3];
                        Elements[i + 1].EN = double.Parse(split[4]);
                        Elements[i + 1].Radius = double.Parse(split[5]);
                        Elements[i + 1].Group = int.Parse(split[6]);
                        Elements[i + 1].Row = int.Parse(split[7]);
                        if (split.Length > 8)
                        {
                            Elements[i + 1].Color = Color.FromName(split[8].Trim());
                        }
                        else
                        {
                            Elements[i + 1].Color = Color.Gray;
                        }
                    }
                    else
                        Core.LogLine("could not parse line " + i + ": " + s[i]);


                    Core.LogLine("  p:" + Elements[i + 1].Protons + " m:" + Elements[i + 1].Mass + " n:" + Elements[i + 1].Neutrons
                        + " a:" + Elements[i + 1].Abbreviation + " n:" + Elements[i + 1].Name + " en:" + Elements[i + 1].EN + " radius:" + Elements[i + 1].Radius + " c:" + Elements[i + 1].Color);
                }
                Core.LogLine("  fertig");
            }
            catch (System.IO.IOException)
            {
                // On any failure an error box is shown and loading stops; entries after the
                // failing line keep default values.
                Core.ErrorBox("Configuration file (\"Config/Elements.txt\") not found or invalid.");
            }
            catch (Exception exc)
            {
                Core.ErrorBox("Configuration file (\"Config/Elements.txt\") not found or invalid.\n\n" + exc.Message);
            }
        }
    }
}
