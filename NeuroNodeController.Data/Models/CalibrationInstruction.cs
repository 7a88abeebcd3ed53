/*
 * Pairs a duration and an integer switch with a display string, and has no behaviour of its own.
 */
using System;

namespace NeuroNodeController.Data.Models
{
    public class CalibrationInstruction
    {
        public TimeSpan Span { get; set; }

        public int Switch { get; set; }

        public string Display { get; set; }
    }
}
