/*
 * Holds the active Guid-to-text table and tracks WPF controls tagged with a Guid, storing them as
 * weak references so registration does not keep them alive. Tagging a control hooks its Loaded
 * event. On load, the control's current text is recorded as the original and replaced with the
 * translation. TranslateForward serves strings used from code, such as LString, through the same
 * table. TranslateAllRegisteredObjects switches language by applying English first and then the
 * new table to live controls, raising LanguageChanged after each. TranslateFrom accumulates the
 * first text seen per Guid and backs TranslateBackward and IdentifyAllRegisteredObjects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Threading;
using Utilities;

namespace Localization
{
	public static class Translator
	{
		#region Private variables
		static readonly bool IsInDesign;

		/// <summary>
		/// First text seen per Guid; entries are only added, never replaced or removed.
		/// </summary>
		static readonly Dictionary<Guid, string> TranslateFrom = new Dictionary<Guid, string>();
		/// <summary>
		/// Replaced wholesale by SetTranslations, never merged; a Guid missing here falls back to
		/// the text the caller passes.
		/// </summary>
		static Dictionary<Guid, string> _translateTo = new Dictionary<Guid, string>();
		/// <summary>
		/// AddValue removes a control from its previous list first, so a live control sits under
		/// one Guid at a time.
		/// </summary>
		static SortedDictionary<Guid, List<WeakReference>> _objects;//maps tid with textblocks
		#endregion
		#region Attachable property of Translator in XAML
		/// <summary>
		/// Changing the property runs OnTIDChanged. The SetTID and GetTID accessors do not touch
		/// the property value: they register directly and search the registry of controls.
		/// </summary>
		public static readonly DependencyProperty TIDProperty = DependencyProperty.RegisterAttached(
			"TID",
			typeof(Guid),
			typeof(Translator),
			new FrameworkPropertyMetadata(Guid.Empty, OnTIDChanged));
		#endregion

		#region Constructor
		static Translator()
		{
			IsInDesign = DesignerProperties.GetIsInDesignMode(new DependencyObject());
			_objects = new SortedDictionary<Guid, List<WeakReference>>();

			// LoadLanguage handles its own file errors. This catch covers anything else and leaves
			// _translateTo empty, so lookups return the passed text.
			try
			{
				var selectedLanguage = LanguageFilesUtils.GetCurrentLanguage();

				Dictionary<Guid, string> translations = LanguageFilesUtils.LoadLanguage(selectedLanguage);
				// No handler can be attached yet, because subscribing to the static event would
				// first run this constructor.
				SetTranslations(translations);
			}
			catch (Exception err)
			{
				LogWriter.LogSystem(err.ToString());
				MessageBox.Show("Error initializing translation module");
			}
		}
		#endregion

		#region Public functions
		public static event EventHandler LanguageChanged;

		public static bool IsInDesignMode
		{
			get
			{
				return IsInDesign;
			}
		}

		public static string TranslateForward(LString lString)
		{
			if (IsInDesignMode)
			{
				return lString.Original;
			}
			return TranslateForward(lString.TID, lString.Original);
		}

		public static string TranslateForward(Guid id, string from)
		{
			if (IsInDesignMode)
			{
				return from;
			}
			// The caller's text is recorded first, so TranslateBackward can return it even when
			// this id has no translation.
			StoreOriginal(id, from);
			if (_translateTo.ContainsKey(id))
			{
				return _translateTo[id];
			}
			return from;
		}

		/// <summary>
		/// Has no design-mode check. Returns the first recorded text for id, or from when none was
		/// recorded.
		/// </summary>
		public static string TranslateBackward(Guid id, string from)
		{
			if (TranslateFrom.ContainsKey(id))
			{
				return TranslateFrom[id];
			}
			return from;
		}

		/// <summary>
		/// Example: if the new table lacks Guid X but English has it, X's controls show English
		/// rather than the previous language. Controls whose Guid is in neither table keep their
		/// current text. LanguageChanged fires twice.
		/// </summary>
		public static void TranslateAllRegisteredObjects(Dictionary<Guid, string> translations)
		{
			if (IsInDesignMode)
			{
				return;
			}
			const string selectedLanguage = LanguageFilesUtils.DefaultLanguageReg;
			Dictionary<Guid, string> translationToDefaultLanguage = LanguageFilesUtils.LoadLanguage(selectedLanguage);
			SetTextForAllRegisteredObjects(translationToDefaultLanguage);//Set Default language first for any missing keys
			SetTranslations(translationToDefaultLanguage);
			SetTextForAllRegisteredObjects(translations);
			SetTranslations(translations);
		}

		static void SetTextForAllRegisteredObjects(Dictionary<Guid, string> translations)
		{
			// Walks the translation keys rather than the registered controls. Dead references are
			// skipped here but not pruned.
			foreach (Guid guid in translations.Keys)
			{
				if (_objects.ContainsKey(guid))
				{
					foreach (WeakReference weakReference in _objects[guid])
					{
						if (weakReference.IsAlive)
						{
							var obj = weakReference.Target as DependencyObject;
							if (obj != null)
							{
								string text = translations[guid];
								// Captures the control's text before it is overwritten, in case
								// this Guid has no original yet.
								StoreOriginal(guid, obj);
								SetObjectText(obj, text);
							}
						}
					}
				}
			}
		}

		private static void SetTranslations(Dictionary<Guid, string> translations)
		{
			// The dictionary is kept by reference, so later edits by the caller show up in
			// lookups.
			_translateTo = translations;
			FireLanguageChanged();
		}

		private static void FireLanguageChanged()
		{
			if (LanguageChanged != null)
			{
				LanguageChanged(null, EventArgs.Empty);
			}
		}

		private static void StoreOriginal(Guid id, DependencyObject obj)
		{
			if (!TranslateFrom.ContainsKey(id))
			{
				string text = GetObjectText(obj);
				TranslateFrom[id] = text;
			}
		}

		private static void StoreOriginal(Guid id, string text)
		{
			if (!TranslateFrom.ContainsKey(id))
			{
				TranslateFrom[id] = text;
			}
		}

		/// <summary>
		/// Returns the live dictionary, not a copy.
		/// </summary>
		public static Dictionary<Guid, string> IdentifyAllRegisteredObjects()
		{
			return TranslateFrom;
		}
		#endregion
		#region Private static helper functions
		/// <summary>
		/// GroupBox and TabItem are tested before ContentControl so their Header is read rather
		/// than their Content. A non-string Header or Content yields null. Any other type reaches
		/// the throw after the try, which propagates to the caller.
		/// </summary>
		private static string GetObjectText(DependencyObject obj)
		{
			try
			{
				if (obj is GroupBox)
				{
					var groupBox = (GroupBox)obj;
					return groupBox.Header as string;
				}
				if (obj is TabItem)
				{
					var tabItem = (TabItem)obj;
					return tabItem.Header as string;
				}
				if (obj is MenuItem)
				{
					var menuItem = (MenuItem)obj;
					return menuItem.Header as string;
				}
				if (obj is ContentControl)
				{
					var contentControl = (ContentControl)obj;
					return contentControl.Content as string;
				}
				if (obj is TextBlock)
				{
					var textBlock = (TextBlock)obj;
					return textBlock.Text;
				}
				if (obj is Grid)
				{
					return "";
				}
				if (obj is Panel)
				{
					return "";
				}
				if (obj is Path)
				{
					return "";
				}
			}
			catch (Exception err)
			{
				LogWriter.LogSystem(err.ToString());
				return "";
			}

			throw new Exception("Unsupported control");
		}

		private static void SetObjectText(DependencyObject obj, string text)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is Grid)
			{
				return;
			}
			try
			{
				// Invoke runs the setter synchronously on the control's UI thread and blocks the
				// caller until it finishes.
				Dispatcher dispatcher = obj.Dispatcher;

				var setter = new Action(() =>
				{
					if (obj is Grid)
					{
						return;
					}
					if (obj is Panel)
					{
						return;
					}
					if (obj is Path)
					{
						return;
					}
					if (obj is ToggleButton)
					{
						var toggleButton = (ToggleButton)obj;
						toggleButton.Content = text;
						return;
					}
					if (obj is GroupBox)
					{
						var groupBox = (GroupBox)obj;
						groupBox.Header = text;
						return;
					}
					if (obj is TabItem)
					{
						var tabItem = (TabItem)obj;
						tabItem.Header = text;
						return;
					}
					if (obj is MenuItem)
					{
						var menuItem = (MenuItem)obj;
						menuItem.Header = text;
						return;
					}
					if (obj is TextBlock)
					{
						var textBlock = (TextBlock)obj;
						textBlock.Text = text;
						return;
					}
					if (obj is ContentControl)
					{
						var contentControl = (ContentControl)obj;
						contentControl.Content = text;
						return;
					}
					// Invoke rethrows this on the calling thread, where the catch below only logs
					// it.
					throw new Exception("Unsupported control");
				});
				dispatcher.Invoke(setter);
			}
			catch (Exception err)
			{
				LogWriter.LogSystem(err.ToString());
			}
		}
		#endregion

		#region Attachable property accessors
		/// <summary>
		/// Forgets all registrations; Loaded handlers already attached stay hooked and still
		/// translate on later loads.
		/// </summary>
		public static void ClearObjects()
		{
			_objects = new SortedDictionary<Guid, List<WeakReference>>();
		}

		public static Guid GetTID(DependencyObject obj)
		{
			Guid tid = FindIdForObject(obj);
			return tid;
		}

		/// <summary>
		/// Linear scan over every Guid's list. Returns Guid.Empty when the control is not
		/// registered or its reference has died.
		/// </summary>
		static Guid FindIdForObject(DependencyObject obj)
		{
			foreach (KeyValuePair<Guid, List<WeakReference>> pair in _objects)
			{
				foreach (WeakReference weakReference in pair.Value)
				{
					if (weakReference.IsAlive)
					{
						var control = weakReference.Target as DependencyObject;
						if (control == obj)
						{
							return pair.Key;
						}
					}
				}
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Throws unless the control is registered. Removes it from its old list, iterating a copy
		/// so removal is allowed, then registers it under newId with a fresh Loaded hook.
		/// </summary>
		public static void SetNewIdForControl(DependencyObject control, Guid newId)
		{
			Guid oldId = GetTID(control);
			if (oldId == Guid.Empty)
			{
				throw new ArgumentException("Control not found");
			}
			var l = new List<WeakReference>(_objects[oldId]);
			foreach (WeakReference weakReference in l)
			{
				var reference = weakReference.Target as DependencyObject;
				if (reference != null && reference == control)
				{
					_objects[oldId].Remove(weakReference);
				}
			}
			SetTID(control, newId);
		}

		public static Guid GetNewValue()
		{
			return Guid.NewGuid();
		}

		public static void SetTID(DependencyObject obj, Guid value)
		{
			AddValue(obj, value);
		}

		/// <summary>
		/// RemoveValue runs first so a control moving to a new Guid leaves its old list.
		/// </summary>
		static void AddValue(DependencyObject obj, Guid value)
		{
			RemoveValue(obj, value);
			if (!_objects.ContainsKey(value))
			{
				_objects.Add(value, new List<WeakReference>());
			}
			_objects[value].Add(new WeakReference(obj));

			// Runs on each Loaded event. It reads the control's current text, records it if this
			// Guid has none yet, and writes the translation or that same text.
			var translate = new RoutedEventHandler((sender, e) =>
			{
				string text = GetObjectText(obj);
				StoreOriginal(value, text);
				SetObjectText(obj, TranslateForward(value, text));
			});
			RegisterOnLoad(obj, translate);
		}

		/// <summary>
		/// Grid, other panels and Path shapes stay registered but are never hooked. A control is at
		/// most one of ContentControl, TextBlock and MenuItem, so it gets at most one hook. The -=
		/// before += stops the same handler from being attached twice.
		/// </summary>
		private static void RegisterOnLoad(DependencyObject obj, RoutedEventHandler register)
		{
			if (obj is Grid)
			{
				return;
			}
			if (obj is Panel)
			{
				return;
			}
			if (obj is Path)
			{
				return;
			}
			if (obj is GroupBox)
			{
				var groupBox = (GroupBox)obj;
				groupBox.Loaded -= register;
				groupBox.Loaded += register;
				return;
			}
			if (obj is ContentControl)
			{
				var control = (ContentControl)obj;
				control.Loaded -= register;
				control.Loaded += register;
			}
			if (obj is TextBlock)
			{
				var textBlock = (TextBlock)obj;
				textBlock.Loaded -= register;
				textBlock.Loaded += register;
			}
			if (obj is MenuItem)
			{
				var menuItem = (MenuItem)obj;
				menuItem.Loaded -= register;
				menuItem.Loaded += register;
			}
		}

		/// <summary>
		/// Removes obj from whichever Guid it is currently under, and drops that Guid once its list
		/// is empty.
		/// </summary>
		static void RemoveValue(DependencyObject obj, Guid value)
		{
			Guid id = FindIdForObject(obj);
			if (_objects.ContainsKey(id))
			{
				RemoveObj(_objects[id], obj);
				if (_objects[id].Count == 0)
				{
					_objects.Remove(id);
				}
			}
		}

		/// <summary>
		/// Also prunes dead references. The index stays put after a removal, so the element that
		/// shifts into place is still checked.
		/// </summary>
		static void RemoveObj(List<WeakReference> weakReferences, DependencyObject obj)
		{
			int i = 0;
			while (i < weakReferences.Count)
			{
				WeakReference reference = weakReferences[i];
				if (!reference.IsAlive)
				{
					weakReferences.RemoveAt(i);
					continue;
				}
				if (reference.Target == obj)
				{
					weakReferences.RemoveAt(i);
					continue;
				}
				i++;
			}
		}

		static void OnTIDChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			if (args.NewValue is Guid)
			{
				AddValue(obj, (Guid)args.NewValue);
			}
		}
		#endregion

		/// <summary>
		/// new Guid throws FormatException on a malformed string; otherwise this behaves like
		/// SetTID.
		/// </summary>
		public static void SetTIDS(DependencyObject mnuExit, string p)
		{
			SetTID(mnuExit, new Guid(p));
		}
	}
}
