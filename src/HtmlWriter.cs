/*
 * Writes HTML to a TextWriter, either starting a full page itself or continuing one the caller
 * began. Begin and End keep a stack of open tag names so that End closes the most recent one.
 * Dispose writes the closing body and html tags and disposes the wrapped writer.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Circuit
{
	public class HtmlWriter : IDisposable
	{
		TextWriter w;
		Stack<string> elmStack = new Stack<string> ();
		
		public HtmlWriter (TextWriter w, string title)
		{
			this.w = w;
			w.WriteLine ("<!DOCTYPE html>");
			w.WriteLine ("<html>");
			w.WriteLine ("<head>");
			w.WriteLine ("<title>{0}</title>", Escape(title));
			w.WriteLine ("</head>");
			w.WriteLine ("<body>");
		}
		
		public HtmlWriter (TextWriter w)
		{
			this.w = w;
		}
		
		public HtmlWriter (string path, string title) : this (new StreamWriter (path), title)
		{
		}
		
		public HtmlWriter (string path) : this (new StreamWriter (path))
		{
		}
		
		static string Escape (string text)
		{
			// Ampersands are replaced first so the entities added for < and > are not escaped a
			// second time.
			return text.Replace ("&", "&amp;").Replace ("<", "&lt;").Replace (">", "&gt;");
		}
		
		#region IDisposable implementation
		public void Dispose ()
		{
			w.WriteLine ("</body></html>");
			w.Dispose ();
		}
		#endregion
		
		public void Begin (string name)
		{
			w.Write ("<" + name + ">");
			elmStack.Push (name);
		}
		
		public void End ()
		{
			// Each End must match an earlier Begin; Stack.Pop throws InvalidOperationException
			// when no tag is open.
			var n = elmStack.Pop ();
			w.WriteLine ("</" + n + ">");
		}
		
		public void Text (string name, string text)
		{
			// Only the text is escaped; the tag name is written as given.
			w.Write ("<{0}>{1}</{0}>", name, Escape(text));
		}
		
		public void Heading (int hlevel, string text)
		{
			w.WriteLine ("<h{0}>{1}</h{0}>", hlevel, Escape(text));
		}
		
		public void Image (string src, int maxSize = 96, string alt = "")
		{
			w.WriteLine ("<img style='max-height:{2}px;max-width:{2}px;' src='{0}' alt='{1}' />", src, Escape (alt), maxSize);
		}
		
		public void Link (string text, string url)
		{
			w.Write ("<a href='");
			w.Write (url);
			w.Write ("'>");
			w.Write (Escape (text));
			w.Write ("</a>");
		}
		
		public void Write (string html)
		{
			w.WriteLine (html);
		}
	}
}
