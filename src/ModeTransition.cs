/*
 * Holds a public index and ModeTransitionType pair, both left at their defaults.
 */
using System;
using System.Drawing.Text;

namespace Drarivan.BarcodeXpressSdk {
    public class ModeTransition {
        public int Index;
        public ModeTransitionType ModeType;

        public ModeTransition() {
        }
    }
}
