using System;

namespace PelvoTia.Evaluations
{
    /// <summary>
    /// v is the base point, xi the search direction and x the step along it; xi is null when v
    /// itself is to be evaluated.
    /// </summary>
    public delegate double ErrorFunction(double[] v, double x, double[] xi);

    public delegate double Function(double xValue);

    public enum FreeFitResult
    {
        Ok,
        Timeout,
        BadValue
    }

    /// <summary>
    /// Derivative-free minimiser for fit parameters, bounded by an error count and a wall-clock
    /// timeout.
    /// </summary>
    public class Powell
    {
        const int MaxErrors = 10;

        private ErrorFunction f;
        private DateTime timeoutTime;
        private int errorCount; //for limiting calls f

        public int ErrorCount
        {
            get { return errorCount; }
            set { errorCount = value; }
        }

        /// <summary>
        /// Terminated once the error function has raised ErrorCount to MaxErrors; every loop checks
        /// this to stop early.
        /// </summary>
        public bool Terminated { get => errorCount >= MaxErrors; }
        public bool TimeoutOrTerminated { get => Terminated || DateTime.Now >= timeoutTime; }

        public Powell(ErrorFunction errorFunction, int timeoutms)
        {
            f = errorFunction;
            // One tick is 100 ns, so 10 000 ticks make one millisecond.
            timeoutTime = DateTime.Now + new TimeSpan(10_000L * timeoutms);
        }

        /// <summary>
        /// Minimize a function of n variables with arbitrary starting directions.
        /// </summary>
        /// <param name="p">Method returns the minimized point.</param>
        /// <param name="xi">Initial guess for directions. (Method returns new directions after minimization.)</param>
        /// <param name="tol">Precision.</param>
        /// <returns>The minimum error.</returns>
        /// <remarks>
        /// Powell, Michael J.D.(1964), "An efficient method for finding the minimum of a function of several variables 
        /// without calculating derivatives".The Computer Journal 7(2): 155–162.
        /// </remarks>
        public double Calculate(double[] p, double[][] xi, double tol)
        {
            // Resets the error limit so one Powell instance can run several minimisations.
            errorCount = 0;
            double fret = f(p, 0, null);
            double[] ptt = (double[])p.Clone();
            double[] ptm = new double[p.Length];
            double[] xit = new double[p.Length];
            // At most 200 sweeps even if neither tolerance nor timeout stop the search.
            for (int iter = 0; iter < 200; iter++)
            {
                double fp = fret;
                double fptt;
                int ibig = 0;
                double del = 0;
                for (int i = 0; i < p.Length; i++)
                { // Minimize along each direction.
                    for (int j = 0; j < p.Length; j++)
                        xit[j] = xi[j][i];
                    fptt = fret;
                    fret = LinMin(p, xit, tol);
                    // Remembers the direction that gave the largest decrease; it is the one
                    // replaced by the averaged direction below.
                    if (Math.Abs(fptt - fret) > del)
                    {
                        del = Math.Abs(fptt - fret);
                        ibig = i;
                    }
                }
                // Relative tolerance: stops when a whole sweep improves the error by less than tol
                // times its size.
                if (2.0 * Math.Abs(fp - fret) <= tol * (Math.Abs(fp) + Math.Abs(fret)) || TimeoutOrTerminated) // termination?
                        return fret;

                for (int j = 0; j < p.Length; j++)
                {
                    ptm[j] = 2.0 * p[j] - ptt[j]; // Construct extrapolated point
                    xit[j] = p[j] - ptt[j]; // and average direction moved.
                    ptt[j] = p[j]; // Save the old starting point.
                }
                fptt = f(ptm, 0, null);
                // Only if the extrapolated point is better is the new direction considered; the t
                // test rejects it when it would make the directions nearly dependent.
                if (fptt < fp)
                {
                    double t = 2.0 * (fp - 2.0 * fret + fptt) * (fp - fret - del) * (fp - fret - del) - del * (fp - fptt) * (fp - fptt);
                    if (t < 0.0)
                    {
                        fret = LinMin(p, xit, tol); // Move to the minimum of the new direction
                        for (int j = 0; j < p.Length; j++) // and save the new direction
                            xi[j][ibig] = xit[j];
                    }
                }
            }
            return fret;
        }

        /// <summary>
        /// Minimises along xi from p; p is moved to the minimum and xi is scaled to the step
        /// actually taken.
        /// </summary>
        private double LinMin(double[] p, double[] xi, double tol)
        {
            // bracket the minimum
            double ax = 0.0, bx = 1.0;
            // Starts the bracket with steps 0 and 1 along xi.
            MnBrak(ref ax, ref bx, out double cx, out double fa, out double fb, out double fc, p, xi);

            // find the minimum between ax and cx
            double fret = Brent(ax, bx, cx, p, xi, tol, out double xmin);

            for (int j = 0; j < p.Length; j++) // construct the vector results to return
            {
                xi[j] *= xmin;
                p[j] += xi[j];
            }
            return fret;
        }

        /// <summary>
        /// Expands ax, bx, cx along xi until fb lies below fa and fc, so the minimum is bracketed
        /// between ax and cx.
        /// </summary>
        private void MnBrak(ref double ax, ref double bx, out double cx, out double fa, out double fb, out double fc, double[] p, double[] xi)
        {
            fa = f(p, ax, xi);
            fb = f(p, bx, xi);
            // Ensures the search runs downhill from ax to bx.
            if (fb > fa)
            {
                (ax, bx) = (bx, ax); // Switch roles of ax and bx
                (fa, fb) = (fb, fa);
            }
            // 1.618034 is the golden ratio, the default growth factor of each new step.
            cx = bx + 1.618034 * (bx - ax);
            fc = f(p, cx, xi);
            while (fb > fc && !TimeoutOrTerminated)
            {
                double r = (bx - ax) * (fb - fc);
                double q = (bx - cx) * (fb - fa);
                // Parabola through the three points; the denominator keeps the sign of q−r but is
                // at least 1e-20, avoiding division by zero on collinear points.
                double u = bx - ((bx - cx) * q - (bx - ax) * r) / (2.0 * (q >= r ? 1 : -1) * Math.Max(Math.Abs(q - r), 1e-20));
                // Limits the parabolic step to 100 times the current interval.
                double ulim = bx + 100.0 * (cx - bx);
                double fu;
                if ((bx - u) * (u - cx) > 0.0) // Parabolic u is bwetween secondb and cx
                {
                    fu = f(p, u, xi);
                    if (fu < fc) // minimum between bx and cx
                    {
                        ax = bx;
                        bx = u;
                        fa = fb;
                        fb = fu;
                        return;
                    }
                    if (fu > fb) // minimum between ax and cx
                    {
                        cx = u;
                        fc = fu;
                        return;
                    }
                    u = cx + 1.618034 * (cx - bx); // parabol doesn's help, take default magnification
                    fu = f(p, u, xi);
                }
                else // no parabolic u
                if ((cx - u) * (u - ulim) > 0.0)
                {
                    fu = f(p, u, xi); // try parabolic u between cx and ulim
                    if (fu < fc)
                    {
                        bx = cx;
                        cx = u;
                        u = cx + 1.618034 * (cx - bx);
                        fb = fc;
                        fc = fu;
                        fu = f(p, u, xi);
                    }
                    // go on
                }
                else if ((u - ulim) * (ulim - cx) >= 0.0) // limit parabolic u to maximum allowed value
                {
                    u = ulim;
                    fu = f(p, u, xi);
                }
                else
                {
                    u = cx + 1.618034 * (cx - bx); // Reject parabolic u, use default magnification
                    fu = f(p, u, xi);
                }
                // eliminate oldest ponts and continue
                ax = bx;
                bx = cx;
                cx = u;
                fa = fb;
                fb = fc;
                fc = fu;
            }
        }

        /// <summary>
        /// Brent's method: golden-section search in [a, b], with parabolic steps when they fall
        /// inside and shrink fast enough.
        /// </summary>
        private double Brent(double ax, double bx, double cx, double[] pos, double[] xi, double tol, out double xmin)
        {
            // // uses linear search with inverse quadric interpolation as an alternative if bx - ax doesn't shrink fast enough
            double a = ax < cx ? ax : cx; // a et b must be ascending, bracket the minimum first
            double b = ax > cx ? ax : cx;

            double d = 0, e = 0; // error in bracket interval d, and length of last interval e before that
            double x = bx;       // x is the point with least function value found so far (or -v with equal values) 
                                 // w is the point with 2nd to least value, v is the previous value of w,
            double w = x, v = x, xm;

            double fx = f(pos, x, xi);
            double fw = fx, fv = fx;

            for (int iter = 0; iter < 100; iter++)
            {
                xm = 0.5 * (a + b);
                // The 1e-10 term keeps a positive tolerance when the minimum is at x = 0.
                double tol1 = tol * Math.Abs(x) + 1e-10;
                double tol2 = 2 * tol1;
                if (Math.Abs(x - xm) <= tol2 - 0.5 * (b - a) || TimeoutOrTerminated) //cancellation criterion
                                break;          // done with parabolic step
                double u; //d is the step before last, u is the output of the last step
                if (Math.Abs(e) > tol1)
                { // construct a trial parabolic fit
                    double r = (x - w) * (fx - fv);
                    double q = (x - v) * (fx - fw);
                    double p = (x - v) * q - (x - w) * r;
                    q = 2.0 * (q - r);
                    if (q > 0) p = -p;
                    q = Math.Abs(q);
                    double etemp = e;
                    e = d;
		            // The parabolic step is refused if it is not less than half the step before
		            // last or would leave [a, b].
		            if (Math.Abs(p) >= Math.Abs(0.5 * q * etemp) || p <= q * (a - x) || p >= q * (b - x))
                    {
                        // 0.3819660 is 1 minus the inverse golden ratio, the fraction of the
                        // larger part taken by a golden-section step.
                        const double cgold = 0.3819660;
                        double bax = x >= xm ? a - x : b - x;
                        e = bax;
                        d = cgold * bax;
                    }
                    else // p-Schritt akzeptieren
                    {
                        d = p / q;
                        // Keeps the new point at least tol2 away from the bracket ends.
                        if (x + d - a < tol2 || b - x - d < tol2)
                            d = xm >= x ? tol1 : -tol1;
                    }
                }
                else
                {
                    const double cgold = 0.3819660;
                    double bax = x >= xm ? a - x : b - x;
                    e = bax;
                    d = cgold * bax;
                }
                // Never evaluates closer than tol1 to x, as closer points could not be told apart.
                u = Math.Abs(d) >= tol1 ? x + d : d >= 0 ? x + tol1 : x - tol1;
                double fu = f(pos, u, xi);

                if (fu <= fx) // new minimum fu iterated
                {
                    if (u >= x)
                        a = x;
                    else
                        b = x;
                    v = w;
                    w = x;
                    x = u;
                    fv = fw;
                    fw = fx;
                    fx = fu;
                }
                else
                {
                    if (u < x)
                        a = u;
                    else
                        b = u;

                    // Keeps w and v as the second and third best points for the next parabola.
                    if (fu <= fw || w == x)
                    {
                        v = w;
                        w = u;
                        fv = fw;
                        fw = fu;
                    }
                    else if (fu <= fv || v == x || v == w)
                    {
                        v = u;
                        fv = fu;
                    }
                }
            }
            xmin = x;
            return fx;
        }
    }
}
