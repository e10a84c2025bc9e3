/*
 * Models molecules in 3D for an iterative layout: atoms with an element, position and velocity,
 * connections, and target distances between pairs. ApproximationStep moves every atom once:
 * constraints pull or push their pair towards the target distance, every pair of atoms repels in
 * proportion to their radii, then velocities move positions with damping and all atoms are shifted
 * so their mean position is the origin. Repeated calls continue the layout from the current
 * positions and velocities.
 */
using System;
using System.Collections.Generic;

using Microsoft.DirectX;

namespace Program
{
    class Atom3D
    {
        public Element E;
        public Vector3 P;
        public Vector3 tmpP;
        public int tmpCnt;
        public Vector3 V = new Vector3();
        public Atom3D()
        {
            // Defaults to the first entry after the placeholder.
            E = Element.Elements[1];
            P = new Vector3(0f, 0f, 0f);
        }
        public Atom3D(Element e, Vector3 p)
        {
            E = e;
            P = p;
        }
        public Atom3D(string e, Vector3 p)
        {
            // Find throws when no abbreviation, name or name prefix matches.
            E = Element.Find(e);
            P = p;
        }

    }
    class Connection3D
    {
        public Atom3D A, B;
        public Connection3D(Atom3D a, Atom3D b)
        {
            A = a;
            B = b;
        }
    }
    class Constraint3D
    {
        public Atom3D A, B;
        public float Distance;

        public Constraint3D(Atom3D a, Atom3D b, float dist)
        {
            A = a;
            B = b;
            Distance = dist;
        }
        public Constraint3D() { }
    }
    class Formula3D
    {
        public List<Atom3D> Atoms = new List<Atom3D>();
        public List<Connection3D> Connections = new List<Connection3D>();
        public List<Constraint3D> Constraints = new List<Constraint3D>();
        public Random rand = new Random();

        public void ApproximationStep(float fe)
        {
            foreach (Atom3D a in Atoms)
            {
                a.tmpP = new Vector3(0f, 0f, 0f);
                a.tmpCnt = 0;
            }
            foreach (Constraint3D con in Constraints)
            {
                float dist = (con.A.P - con.B.P).Length();
                // Coincident atoms give no direction to pull along, and dividing by their zero
                // distance would spread NaN to every position; the repulsion below skips them too.
                if (dist == 0) continue;
                // diff is (A-B)(1 - Distance/dist): for dist 2 and Distance 1.5 it is a quarter of
                // A-B with length 0.5, the excess, so A moves towards B and B towards A; below
                // Distance the sign flips and they push apart.
                Vector3 diff = con.A.P - con.B.P - ((con.A.P - con.B.P) * (1f / dist * con.Distance));

                con.A.V -= diff;
                con.B.V += diff;
            }
            {
                // The repulsion strength is (fe*0.1) squared.
                float fa = fe * 0.1f;
                fa *= fa;
                for (int i = 0; i < Atoms.Count; i++)
                {
                    Atom3D ai = Atoms[i];
                    // Both loops cover all atoms, so each pair is handled twice, once from each
                    // side; the self pair has zero distance and is skipped.
                    for (int k = 0; k < Atoms.Count; k++)
                    {
                        Atom3D ak = Atoms[k];
                        Vector3 diff = ak.P - ai.P;

                        // After squaring twice, dist holds the fourth power of the distance;
                        // dividing diff, whose length is the distance, by it gives a push that
                        // falls with the cube of the distance and grows with both radii.
                        float dist = diff.Length();
                        dist *= dist;
                        dist *= dist;

                        if (dist > 0 && !float.IsNaN(dist))
                        {
                            diff.Scale(fa * (float)ai.E.Radius * (float)ak.E.Radius / dist);

                            ai.V -= diff;
                            ak.V += diff;
                        }
                    }
                }

                foreach (Atom3D a in Atoms)
                {
                    // Positions advance by a tenth of the velocity, and velocity keeps 90% each
                    // step, which damps motion.
                    a.P += a.V * 0.1f;
                    a.V *= 0.9f;
                }
                Vector3 c = new Vector3(0f, 0f, 0f);
                foreach (Atom3D a in Atoms) { c += a.P; }
                // Subtracting the mean position keeps the atoms centred on the origin; with no
                // atoms the loops do nothing.
                c *= 1f / Atoms.Count;
                foreach (Atom3D a in Atoms)
                {
                    a.P -= c;
                }
            }
        }
    }
}
