/*
 * Pairs a Guid key with its source-language text; Translated asks Translator on every read, so it
 * follows language switches without rebuilding the object.
 */
using System;

namespace Localization
{
	public class LString
	{
		public static readonly LString Empty = new LString(Guid.Empty, "");

		readonly Guid _id;
		readonly string _original;
		public Guid TID
		{
			get
			{
				return _id;
			}
		}

		public string Original
		{
			get
			{
				return _original;
			}
		}

		public string Translated
		{
			get
			{
				return Translator.TranslateForward(this);
			}
		}

		public LString(string guidString, string translateString)
			: this(new Guid(guidString), translateString)
		{
		}

		public LString(Guid id, string original)
		{
			_id = id;
			_original = original;
		}
	}
}
