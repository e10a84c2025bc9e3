/*
 * Moves 3D atoms toward the pair distances set by the constraints; each ApproximationStep turns
 * distance errors into velocity changes, moves and damps the atoms, then re-centres them.
 */
namespace Program {
using System;
using System.Collections.Generic;
using System.Windows.Forms;
    class Formular3D {
    public List<Atom3D> Atoms = new List<Atom3D>();
    public List<Connection3D> Connections = new List<Connection3D>();
    public Random rand = new Random();
    public List<Constraint3D> Constraints = new List<Constraint3D>();
    public void ApproximationStep() {
        foreach (Atom3D a in Atoms) {
            a.tmpP = new Microsoft.DirectX.Vector3(0, 0, 0);
            a.tmpCnt = 0;
        }
        float cd;
        Microsoft.DirectX.Vector3 cv;
        foreach (Constraint3D cc in Constraints) {
            cd = (cc.A.P - cc.B.P).Length();
            // cv is the separation scaled by (1 - Distance/cd): at cd 3 and Distance 2 it has
            // length 1, pulling each atom toward the other at speed 1; pairs that are too close
            // get pushed apart.
            cv = cc.A.P - cc.B.P - (cc.A.P - cc.B.P) * (1f / cd * cc.Distance);
            cc.A.V -= cv;
            cc.B.V += cv;
        }
        foreach (Atom3D a in Atoms) {
            // A step of 0.1 and 10% damping make the motion settle.
            a.P += a.V * 0.1f;
            a.V *= 0.9f;
        }
        {
            Microsoft.DirectX.Vector3 center = new Microsoft.DirectX.Vector3(0, 0, 0);
            foreach (Atom3D a in Atoms) {
                center += a.P;
            }
            // Removes drift by keeping the centroid at the origin.
            center *= 1f / Atoms.Count;
            foreach (Atom3D a in Atoms) {
                a.P -= center;
            }
        }
    }
}
}
