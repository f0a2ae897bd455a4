using System.Windows;
using System.Windows.Media;

namespace Dorleno
{
    public class LGBrush
    {
        private Color startColor = Colors.White;
        private Color endColor = Colors.LightGray;
        private Point startPoint = new Point(0, 0);
        private Point endPoint = new Point(0,1);

        public Color StartColor
        {
            get { return startColor; }
            set { startColor = value; }
        }
        public Color EndColor
        {
            get { return endColor; }
            set { endColor = value; }
        }
        public Point StartPoint
        {
            get { return startPoint; }
            set { startPoint = value; }
        }
        public Point EndPoint
        {
            get { return endPoint; }
            set { endPoint = value; }
        }

        public LGBrush()
        { }

        public LGBrush(Color startcolor, Color endcolor)
        {
            StartColor = startcolor;
            EndColor = endcolor;
        }

        public LinearGradientBrush Brush
        {
            get
            {
                LinearGradientBrush filLGB = new LinearGradientBrush();
                filLGB.StartPoint = StartPoint;
                filLGB.EndPoint = EndPoint;
                GradientStop grLGS = new GradientStop();
                grLGS.Color = StartColor;
                grLGS.Offset = .0;
                filLGB.GradientStops.Add(grLGS);
                grLGS = new GradientStop();
                grLGS.Offset = 1;
                grLGS.Color = EndColor;
                filLGB.GradientStops.Add(grLGS);
                return filLGB;
            }
        }

        public static LinearGradientBrush GetBrush(Color startcolor, Color endcolor, Point startpoint, Point endpoint)
        {
            LinearGradientBrush filLGB = new LinearGradientBrush();
            filLGB.StartPoint = startpoint;
            filLGB.EndPoint = endpoint;
            GradientStop grLGS = new GradientStop();
            grLGS.Color = startcolor;
            grLGS.Offset = .0;
            filLGB.GradientStops.Add(grLGS);
            grLGS = new GradientStop();
            grLGS.Offset = 1;
            grLGS.Color = endcolor;
            filLGB.GradientStops.Add(grLGS);
            return filLGB;
        }
    }
}
