// A stand-in for the program that sends channels to ValraTix: PostMessage TITLE MSG WPARAM, MSG in
// hex. It finds the top-level X window named TITLE and posts MSG to the form in it as Mono's
// Windows Forms posts its own messages: a ClientMessage of type _SWF_PostMessageAtom.
using System;
using System.Runtime.InteropServices;

namespace PostMessage
{
	class Program
	{
		const string X11 = "libX11.so.6";
		[DllImport(X11)] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport(X11)] static extern IntPtr XDefaultRootWindow(IntPtr display);
		[DllImport(X11)] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
		[DllImport(X11)] static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
		[DllImport(X11)] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
		[DllImport(X11)] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, long[] xevent);
		[DllImport(X11)] static extern int XCloseDisplay(IntPtr display);
		[DllImport(X11)] static extern int XFree(IntPtr data);

		static IntPtr[] Children(IntPtr display, IntPtr window)
		{
			IntPtr root, parent, list;
			int count;
			XQueryTree(display, window, out root, out parent, out list, out count);
			IntPtr[] children = new IntPtr[count];
			if (count > 0)
			{
				Marshal.Copy(list, children, 0, count);
				XFree(list);
			}
			return children;
		}

		static int Main(string[] args)
		{
			IntPtr display = XOpenDisplay(IntPtr.Zero);
			foreach (IntPtr window in Children(display, XDefaultRootWindow(display)))
			{
				IntPtr name;
				if (XFetchName(display, window, out name) == 0)
					continue;
				string title = Marshal.PtrToStringAnsi(name);
				XFree(name);
				if (title != args[0])
					continue;
				// Under Mono's X11 driver the form's handle is the one child of the titled window.
				IntPtr form = Children(display, window)[0];
				long[] xevent = new long[24];
				xevent[0] = 33; // ClientMessage
				xevent[4] = (long)form;
				xevent[5] = (long)XInternAtom(display, "_SWF_PostMessageAtom", false);
				xevent[6] = 32;
				xevent[7] = (long)form;
				xevent[8] = Convert.ToInt64(args[1], 16);
				xevent[9] = Int64.Parse(args[2]);
				XSendEvent(display, form, false, IntPtr.Zero, xevent);
				XCloseDisplay(display);
				return 0;
			}
			Console.Error.WriteLine("No window titled " + args[0]);
			return 1;
		}
	}
}
