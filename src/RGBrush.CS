using System.Windows;
using System.Windows.Media;



namespace Dorleno
{
    public class RGBrush
    {
        private Color color = Colors.DarkGreen;

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public RGBrush()
        { }

        public RGBrush(Color c)
        {color = c;}

        public RadialGradientBrush Brush
        {
            get
            {
                RadialGradientBrush filRGB = new RadialGradientBrush();
                filRGB.RadiusX = .7;
                filRGB.RadiusY = .7;
                filRGB.GradientOrigin = new Point(.7,.3);

                GradientStop grLGS = new GradientStop();
                grLGS.Color = Colors.White;
                grLGS.Offset = .0;

                filRGB.GradientStops.Add(grLGS);
                
                grLGS = new GradientStop();
                grLGS.Offset = 1;
                grLGS.Color = color;
                filRGB.GradientStops.Add(grLGS);
                return filRGB;
            }
        }
        
        public static RadialGradientBrush GetBrush(Color StartColor, Color EndColor, double Radius, Point Origin)
        {
            RadialGradientBrush filRGB = new RadialGradientBrush();
            filRGB.RadiusX = Radius;
            filRGB.RadiusY = Radius;
            filRGB.GradientOrigin = Origin;

            GradientStop grLGS = new GradientStop();
            grLGS.Color = StartColor;
            grLGS.Offset = .0;

            filRGB.GradientStops.Add(grLGS);

            grLGS = new GradientStop();
            grLGS.Offset = 1;
            grLGS.Color = EndColor;
            filRGB.GradientStops.Add(grLGS);
            return filRGB;
        }
    }
}
