/*
 * Injectable localization that looks up text by key, lists the available languages and raises an
 * event when a language is loaded.
 */
using System;
using DependencyInjectionFramework;
using System.Collections.Generic;

namespace CalraTo.LocalizationManagement
{
	public interface ILocalizationController : IInjectable
	{
		event EventHandler OnLanguageLoaded;
		bool IsInitialized ();
		String GetLocalizationText (string key);
		List<Language> GetAvailableLanguages ();
		void Dispose ();
	}
}
