using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Shapes;
using System;
using System.Windows.Controls.Primitives;
using Dorleno;
using Path = System.IO.Path;

namespace Dorleno
{
    /// <summary>
    /// Geometry factory class
    /// </summary>
    public static class GeometryFactory
    {
        /// <summary>
        /// Get the geometry of a shape
        /// </summary>
        /// <param name="g">Shape kind</param>
        /// <returns>Return geometry or null</returns>
        public static Geometry GetGeometry(Geometries g)
        {
            Geometry geometry = null;
            if (g == Geometries.Ellipse)
                geometry = new EllipseGeometry(new Rect(0, 0, 20, 20));
            else if (g == Geometries.Rectangle)
                geometry = new RectangleGeometry(new Rect(0, 0, 20, 20));
            return geometry;
        }
    }

    /// <summary>
    ///DGrid row color class
    /// </summary>
    public class DGridRowColor
    {
        /// <summary>
        /// Bolded text
        /// </summary>
        public bool IsBold = false;

        /// <summary>
        /// Italic text
        /// </summary>
        public bool IsItalic = false;

        /// <summary>
        /// Font color
        /// </summary>
        public bool ForeColor = false;

        /// <summary>
        /// Background color
        /// </summary>
        public bool BackColor = false;
        private Brush foreground = Brushes.Transparent;
        private Brush background = Brushes.Transparent;

        /// <summary>
        /// Set and Get the text color
        /// </summary>
        public Brush Foreground {
            get { return foreground; }
            set {
                ForeColor = true;
                foreground = value;
            }
        }

        /// <summary>
        /// Set and Get the background color
        /// </summary>
        public Brush Background {
            get { return background; }
            set {
                BackColor = true;
                background = value;
            }
        }

        /// <summary>
        /// List of Targets
        /// </summary>
        public List<string> Targets = new List<string>();

        /// <summary>
        /// Check if in targets
        /// </summary>
        /// <param name="FieldName">Field name</param>
        /// <returns>Return true if in targets</returns>
        public bool IsInTargets(string FieldName)
        {
            return Targets.Contains(FieldName);
        }
    }

}
