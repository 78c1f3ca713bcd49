using System;
using System.Xml;

namespace PelvoTia.Evaluations
{
  /// <summary>
  /// Eine exponentielle Anpassungsfunktion von der Form A*exp(-x/B)
  /// bzw. der Form A*exp(-x/B) + C (wenn Unterklasse EnvFit) oder eine ähnliche Funktion.
  /// </summary>
  public abstract class ExpFits : RangeEvaluation
  {
    /// <summary>
    /// C is also saved for ExpFit, where it is set to 0, so both subclasses share one XML layout.
    /// </summary>
    private double a, b, c;

    /// <summary>
    /// Der A-Anteil der Funktion A*exp(-x/B) [+C].
    /// </summary>
    protected double A { get { return a; } set { a = value; } }

    /// <summary>
    /// Der B-Anteil der Funktion A*exp(-x/B) [+C].
    /// </summary>
    protected double B { get { return b; } set { b = value; } }

    /// <summary>
    /// Der C-Anteil der Funktion A*exp(-x/B) + C.
    /// </summary>
    protected double C { get { return c; } set { c = value; } }

    /// <summary>
    /// Erzeugt eine leere ExpFits.
    /// </summary>
    protected ExpFits(string xmlName, Curves curves)
      : base(xmlName, curves, true)
    {
    }

    /// <summary>
    /// Erzeugt eine ExpFits, die im Kurvenmenü aussehen soll wie die in der XML-Datei 
    /// beschriebene, die aber nicht wirklich erzeugt wird.
    /// </summary>
    /// <param name="xml"></param>
    protected ExpFits(XmlReader xml, Curves curves): base(xml, curves)
    {
      a = XmlConvert.ToDouble(xml.GetAttribute("a"));
      b = XmlConvert.ToDouble(xml.GetAttribute("b"));
      c = XmlConvert.ToDouble(xml.GetAttribute("c"));
    }

    /// <summary>
    /// Speichert in der XML-Datei.
    /// </summary>
    /// <param name="xml"></param>
    protected override void Write(XmlWriter xml)
    {
      base.Write(xml);
      xml.WriteAttributeString("a", XmlConvert.ToString(a));
      xml.WriteAttributeString("b", XmlConvert.ToString(b));
      xml.WriteAttributeString("c", XmlConvert.ToString(c));
    }

    /// <summary>
    /// Gibt den Funktionswert A*exp(-x/B) + C zurück.
    /// </summary>
    /// <param name="x"></param>
    /// <returns></returns>
    internal override double f(double x)
    {
      // B must not be 0; Calculate returns false before using a zero B.
      return A * Math.Exp(-x / B) + C;
    }

    /// <summary>
    /// Ein Parser für die Funktion A*exp(-x/B) + C.
    /// </summary>
    protected class ExpParser : Parser
    {
      /// <summary>
      /// Gibt den Funktionswert A*exp(-x/B) + C für den x-Wert zurück, der im ersten 
      /// Channel der PelvoTia.Communication.UpperManagers.ChannelMan.AllChannels
      /// gespeichert ist.
      /// </summary>
      /// <param name="index"></param>
      /// <returns></returns>
      public override double this[int index]
      {
        get
        {
          // Channel 0 holds the x values; channels 1 to 3 hold A, B and C in the order of the
          // start array given to FreeFitCalculator.
          return GetValue(AllChannels[0][index].ConvertedValue);
        }
      }

      private double GetValue(double x)
      {
        double a, b, c;
        a = AllChannels[1].Value;
        b = AllChannels[2].Value;
        c = AllChannels[3].Value;
        return a * Math.Exp(-x / b) + c;
      }

      /// <summary>
      /// Gibt true zurück, wenn der Channel in der 
      /// PelvoTia.Communication.UpperManagers.ChannelMan.AllChannels
      /// enthalten ist, aber nicht am Index 3 steht.
      /// C wird also nicht angepasst.
      /// </summary>
      /// <param name="channel"></param>
      public override bool IsFitParameter(Channel channel)
      {
        int i = AllChannels.IndexOf(channel);
        // Index 0 is x, not a fit parameter, and index 3 (C) stays at its start value.
        return i >= 0 && i != 3;
      }
    }
  }

  /// <summary>
  /// Eine exponentielle Anpassungsfunktion von der Form A*exp(-x/B), mit Hilfe von FreeFit berechnet.
  /// </summary>
  public class ExpFit : ExpFits
  {
    /// <summary>
    /// Der XML-Name für ExpFit.
    /// </summary>
    public const string XmlName = "expfit";

    /// <summary>
    /// Erzeugt einen leeren ExpFit in der angegebenen Kurvenmenge.
    /// </summary>
    public ExpFit(Curves curves): base(XmlName, curves)
    {
    }

    /// <summary>
    /// Erzeugt einen ExpFit, der im Kurvenmenü aussehen soll wie der 
    /// im XmlReader beschriebene, der aber nicht wirklich erzeugt wird.
    /// </summary>
    /// <param name="xml"></param>
    public ExpFit(XmlReader xml, Curves curves)
      : base(xml, curves)
    {
    }

    /// <summary>
    /// Berechnet die Anpassungsfunktion und gibt true zurück, wenn dies 
    /// innerhalb einer festgelegten Rechenzeit gelingt.
    /// </summary>
    /// <returns></returns>
    protected override bool Calculate()
    {
      if (FirstIndex < 0) return false;
      // Points with zero y or a sign different from the first valid point are left out, because
      // their logarithm is undefined.
      int count=0; // Anzahl aller Datenpunkte im Ausschnitt mit y! = 0
      int sign=0; // Vorzeichen aller y-Werte
      double sumX=0, sumY=0, sumX2=0, sumY2=0, sumXY=0; // X := in den Ausschnitt fallende x-Werte, Y := Logarithmen der in den Ausschnitt fallenden y-Werte (im y-Wert vorher das Vorzeichen entfernt)

      for (int i=MinIndex;i<=MaxIndex;i++) // Werte berechnen
      {
        ChannelValue cvX= XAxis[i];
        ChannelValue cvY= YAxis[i];
        if (ChannelValue.Valid(cvX, cvY))
        {
          // The first valid nonzero y sets the sign; the fit then works on |y|, so the curve may
          // lie entirely below zero.
          if (sign==0) sign=Math.Sign(cvY.ConvertedValue);
          if (sign*cvY.ConvertedValue>0)
          {
            double x= cvX.ConvertedValue;
            double y= Math.Log(sign*cvY.ConvertedValue);
            sumX+= x; sumY+= y;
            sumX2+= x*x; sumY2+= y*y;
            sumXY+= x*y;
            count++;
          }
        }
      }

      // Linear regression of ln|y| on x: a zero determinant (fewer than two distinct x) leaves the
      // slope undefined.
      double d= count*sumX2-sumX*sumX;
      if (d==0) return false;
      C=0; // C auf 0 setzen
      B= (count*sumXY-sumX*sumY)/d; // B aus Regressionsgerade berechnen
      A= (sumX2*sumY-sumX*sumXY)/d;
      if (B==0) return false; // Zum Schluss B negativ wegen e^(-x/B)
      // The slope m of ln|y| = ln A + m*x equals -1/B; for example m = -0.5 gives B = 2.
      B=-1/B;
      // Intercept is ln|A|; the sign is restored, so y values of -3 give A < 0.
      A= sign*Math.Exp(A);

      Parser p= new ExpParser();
      FreeFitCalculator f= new FreeFitCalculator(p, new double[]{A, B, C});
      // The regression values are only starting values; FreeFit refines them with at most 200
      // steps.
      FreeFitResult result= f.Calculate(XAxis, YAxis, MinIndex, MaxIndex, 200);
      // A serious error other than BadValue still counts as success and keeps the regression
      // values.
      if (result>FreeFitResult.Ok)
      {
        if (result==FreeFitResult.BadValue) return false;
      }
      else
      {
        double[] d2= f.ActualValues;
        A= d2[0]; B= d2[1]; C= d2[2]; 
        DrawStatusLine();
      }
      return true;
    }

    /// <summary>
    /// Gibt die aktuellen Parameterwerte A und B zurück.
    /// </summary>
    /// <returns></returns>
    protected override string GetStatusLine()
    {
      System.Text.StringBuilder sb= new System.Text.StringBuilder();
      sb.Append(ChannelValue.ToString("A", A*YFactor, YDec, YUnit));
      sb.Append(";   ");
      sb.Append(ChannelValue.ToString("B", B*XFactor, XDec, XUnit));
      if (XAxis.Conversion!=Conversion.Log && YAxis.Conversion!=Conversion.Log)
        sb.Append("   ($A$*exp(-$x$/$B$))");
      return sb.ToString();
    }
  }

  /// <summary>
  /// Eine exponentielle Anpassungsfunktion von der Form A*exp(-x/B) + C, mit Hilfe von FreeFit berechnet.
  /// Die obere Umhüllende wird durch die Maxima, die untere durch die Minima der Kurve angepasst.
  /// </summary>
  public class EnvFit : ExpFits
  {
    /// <summary>
    /// Der XML-Name für EnvFit.
    /// </summary>
    public const string XmlName = "envfit";

    /// <summary>
    /// Erzeugt einen leeren EnvFit in der angegebenen Kurvenmenge.
    /// </summary>
    public EnvFit(Curves curves): base(XmlName, curves)
    {
    }

    /// <summary>
    /// Erzeugt einen EnvFit, der im Kurvenmenü aussehen soll wie der 
    /// im XmlReader beschriebene, der aber nicht wirklich erzeugt wird.
    /// </summary>
    /// <param name="xml"></param>
    public EnvFit(XmlReader xml, Curves curves)
      : base(xml, curves)
    {
    }

    /// <summary>
    /// Zeichnet die Grafiken der Funktionswerte für f(x) und -f(x).
    /// </summary>
    /// <param name="g"></param>
    /// <param name="m"></param>
    internal override void DrawGraphic(ICanvas g, Metric2D m)
    {
      base.DrawGraphic(g, m);
      // The lower envelope is the mirror image -A*exp(-x/B)+C; A is flipped back at once so the
      // stored result is unchanged.
      A*=-1;
      base.DrawGraphic(g, m);
      A*=-1;
    }

    /// <summary>
    /// Gibt true zurück, wenn sich die Eingabekoordinaten in der Nähe einer Grafik 
    /// des f(x)- oder -f(x)-Wertes befinden.
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    internal override bool IsSelected(Xamarin.Forms.Point pos)
    {
      if (base.IsSelected(pos)) return true;
      // As in DrawGraphic, A is restored before returning.
      A*=-1;
      bool b= base.IsSelected(pos);
      A*=-1;
      return b;
    }

    /// <summary>
    /// Berechnet die Anpassungsfunktionen und gibt true zurück, wenn dies 
    /// innerhalb einer festgelegten Rechenzeit gelingt.
    /// </summary>
    /// <returns></returns>
    protected override bool Calculate()
    {
      if (FirstIndex < 0) return false;
      int n= 0;

      // C wird als Mittelwert der y-Koordinaten im Ausschnitt bestimmt
      C= 0;
      for (int i= MinIndex; i<=MaxIndex; i++)
      {
        ChannelValue cvX= XAxis[i];
        ChannelValue cvY= YAxis[i];
        if (ChannelValue.Valid(cvX, cvY))
        {
          double y= cvY.ConvertedValue;
          C+= y;
          n++;
        }
      }
      // Without valid points, the mean and everything after it are undefined.
      if (n==0) return false;
      C/= n; // Mittelwert der Y-Werte

      // C korrigieren, sobald zwei bzw. drei Durchgänge nach oben und nach unten gezählt sind. [∆y :=  y_i - C]
      double s=0, t=0; // Aufsummierung der negativen Extremwerte ∆y (s) bzw. der positiven Extremwerte ∆y (t)
      double sm=0, tm=0; // Maximale positive (sm) bzw. minimale negative (tm) Werte ∆y
      int r=0, v=0; // Anzahl der Durchgaenge der Kurve durch C von unten nach oben (r) bzw. von oben nach unten (v).
      int q=0; // Markiert, ob die Kurve C zuletzt nach oben (q==1) oder nach unten (q==2) durchquert hat
      // First pass: correct C by the mean of the upper and lower swing peaks, so C lies in the
      // middle even if the curve is not symmetric around its mean.
      for (int i=MinIndex+1; i<=MaxIndex; i++)
      {
        ChannelValue cvX= XAxis[i];
        ChannelValue cvY0= YAxis[i];
        ChannelValue cvY1= YAxis[i-1];
        if (ChannelValue.Valid(cvX, cvY0) && ChannelValue.Valid(cvY1))
        {
          double deltaY= cvY0.ConvertedValue - C;
          if (cvY1.ConvertedValue-C<0 && deltaY>=0)
          {
            q= 1; // Durchgang durch C nach oben
            // Only swings larger than a twentieth of the distance from C to the axis limit count,
            // so noise near C adds no crossing.
            if (tm < (YAxis.Range.Min-C)/20.0) { s+= tm; r++; tm=0; }
          }
          if (cvY1.ConvertedValue-C>=0 && deltaY<0)
          {
            q= 2; // Durchgang durch C nach unten
            if (sm > (YAxis.Range.Max-C)/20.0) { t+= sm; v++; sm=0; }
          }

          switch (q)
          {
          case 1:
            if (deltaY>sm) sm= deltaY;
            break;
          case 2:
            if (deltaY<tm) tm= deltaY;
            break;
          }
          // Stop after two or three swings each way; r and v are then nonzero, so the divisions
          // below are safe.
          if ((r==2 && v==3) || (r==3 && v==2))
          {
            C+= (s/r+t/v)/2.0;
            break;
          }
        }
      }


      // Die Umhüllenden bestimmen
      Channel c1= new Channel(); // Untere Grenze der Umhüllenden: Liste entsprechender x-Werte
      Channel c2= new Channel(); // Untere Grenze der Umhüllenden: Liste entsprechender y-Werte
      Channel c3= new Channel(); // Obere Grenze der Umhüllenden: Liste entsprechender x-Werte
      Channel c4= new Channel(); // Obere Grenze der Umhüllenden: Liste entsprechender y-Werte
      // Second pass: collect one extremum per large half swing, with its x position, for the
      // envelope fits.
      q=0;
      double sAlt=0;
      n= 0; // Zaehlt die y-Werte, die die zum Fitten noetigen Grenzen bilden
      sm= 0; tm= 0;
      double sx= 0; // Summe der x-Werte aller Extremwerte der Umhüllenden
      double ssy= 0; // Summe der Quadrate der Logarithmen der Beträge aller Extremwerte ∆y
      double slny= 0; // Summe der Logarithmen der Beträge aller Extremwerte ∆y
      double slnyx= 0; // Summe der Produkte x*ln|∆y| für die Regress.gerade
      double sxq= 0; // Summe der Quadrate der x-Werte

      for (int i= MinIndex+1; i<=MaxIndex; i++)
      {
        ChannelValue cvX= XAxis[i];
        ChannelValue cvY0= YAxis[i];
        ChannelValue cvY1= YAxis[i-1];
        if (ChannelValue.Valid(cvX, cvY0) && ChannelValue.Valid(cvY1))
        {
          double deltaY= cvY0.ConvertedValue - C;
          if (cvY1.ConvertedValue-C<0 && deltaY>=0)
          {
            q=1; // Durchgang durch C nach oben
            if (tm < (YAxis.Range.Min-C)/20.0)
            {
              c1[c1.ValueCount]= new ChannelValue(sAlt, c1);
              c2[c2.ValueCount]= new ChannelValue(tm+C, c2);
              // The same regression mixes ln|Δy| from both envelopes, for starting values shared
              // by both fits.
              tm= Math.Log(Math.Abs(tm));
              sx+= sAlt;
              slny+= tm;
              sxq+= sAlt*sAlt;
              ssy+= tm*tm;
              slnyx+= sAlt*tm;
              n++;
              tm=0;
            }
          }
          if (cvY1.ConvertedValue-C>=0 && deltaY<0)
          {
            q=2; // Durchgang durch C nach unten
            if (sm > (YAxis.Range.Max-C)/20.0)
            {
              c3[c3.ValueCount]= new ChannelValue(sAlt, c3);
              c4[c4.ValueCount]= new ChannelValue(sm+C, c4);
              sm= Math.Log(Math.Abs(sm));
              sx+= sAlt;
              slny+= sm;
              sxq+= sAlt*sAlt;
              ssy+= sm*sm;
              slnyx+= sAlt*sm;
              n++;
              sm=0;
            }
          }

          switch (q)
          {
          case 1:
            if (deltaY>sm) { sAlt= cvX.ConvertedValue; sm= deltaY; } // größter Wert zwischen C und C nach oben
            break;
          case 2:
            if (deltaY<tm) { sAlt= cvX.ConvertedValue; tm= deltaY; } // kleinster Wert zwischen C und C nach unten
            break;
          }
        }
      } // END die Umhüllenden bestimmen

      // At least two extrema with different x are needed, otherwise the determinant is zero.
      double d= n*sxq-sx*sx;
      if (d==0) return false;
      B= (n*slnyx-sx*slny)/d; // B aus Regressionsgerade berechnen
      A= (sxq*slny-sx*slnyx)/d;
      if (B==0) return false;
      B= -1/B;
      // A is positive here; the upper fit starts with A, the lower one with -A.
      A= (Math.Exp(A));

      Parser p= new ExpParser();

      // Obere Grenze fitten
      FreeFitCalculator f2= new FreeFitCalculator(p, new double[]{A, B, C});
      // The upper envelope comes from the maxima (c3, c4) and the lower one from the minima (c1,
      // c2).
      FreeFitResult fr= f2.Calculate(c3, c4, 0, c3.ValueCount-1, 200);
      if (fr>FreeFitResult.Ok)
      {
        if (fr==FreeFitResult.BadValue) return false;
      }
      else
      {
        // Untere Grenze fitten
        FreeFitCalculator f3= new FreeFitCalculator(new ExpParser(), new double[]{-A, B, C});
        FreeFitResult result= f3.Calculate(c1, c2, 0, c1.ValueCount-1, 200);
        if (result>FreeFitResult.Ok)
        {
          if (result==FreeFitResult.BadValue) return false;
        }
        else
        {
          double[] d1= f2.ActualValues;
          double[] d2= f3.ActualValues;
          // The lower fit has a negative A, so half the difference gives the mean amplitude; B and
          // C are averaged.
          A= (d1[0]-d2[0])/2;
          B= (d1[1]+d2[1])/2;
          C= (d1[2]+d2[2])/2;
          DrawStatusLine();
        }
      }

      return true;
    }

    /// <summary>
    /// Gibt die aktuellen Parameterwerte A, B und C zurück.
    /// </summary>
    /// <returns></returns>
    protected override string GetStatusLine()
    {
      System.Text.StringBuilder sb= new System.Text.StringBuilder();
      sb.Append(ChannelValue.ToString("A", A*YFactor, YDec, YUnit));
      sb.Append(";   ");
      sb.Append(ChannelValue.ToString("B", B*XFactor, XDec, XUnit));
      sb.Append(";   ");
      sb.Append(ChannelValue.ToString("C", C*YFactor, YDec, YUnit));
      sb.Append("   (±$A$*exp(-$x$/$B$)+$C$)");
      return sb.ToString();
    }
  }
}
