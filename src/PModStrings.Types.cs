/*
 * Defines the two kinds of entries in the STRINGS table. ConstString holds fixed text per language
 * and falls back to English, while DynamicString builds its text at request time from other
 * STRINGS entries through the PModStrings singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PMod {
  public partial class PModStrings {
    public interface PModString {
      string GetLocaliseText( int lang );
    }

    public class ConstString : PModString {
      private Dictionary<int, string> translations = new Dictionary<int, string>();

      public ConstString( string en ) {
        AddTranslation( DefineEnum.LANGUAGE.ENGLISH, en );
      }

      public ConstString( string en, string jp ) {
        AddTranslation( DefineEnum.LANGUAGE.ENGLISH, en );
        AddTranslation( DefineEnum.LANGUAGE.JAPANESE, jp );
      }

      public string GetLocaliseText( int lang ) {
        string found;
        // The fallback is English, because that is the only key the constructors always add.
        return translations.TryGetValue( lang, out found ) ? found : translations[ (int)DefineEnum.LANGUAGE.ENGLISH ];
      }

      /// <summary>
      /// Dictionary.Add throws on a repeated language, so each constructor adds each language once.
      /// </summary>
      private void AddTranslation( DefineEnum.LANGUAGE lang, string str ) {
        translations.Add( (int)lang, str );
      }
    }

    public class DynamicString : PModString {
      private string[] rootIds;
      private Func<string[], string> generator;

      public DynamicString( string[] rootIds, Func<string[], string> generator ) {
        this.generator = generator;
        this.rootIds = rootIds;
      }

      /// <summary>
      /// Each root ID is looked up in the same language via GetString, which throws if an ID is
      /// missing from STRINGS. The array keeps the order of rootIds, so the generator can index it
      /// by position.
      /// </summary>
      public string GetLocaliseText( int lang ) {
        return generator( rootIds.Select( id => Instance.GetString( id, lang ) ).ToArray() );
      }
    }
  }
}
