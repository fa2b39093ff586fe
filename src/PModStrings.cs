/*
 * Central text service for the mod: a singleton holding its own string table, plus static helpers
 * that resolve game localisation IDs, format frame counts and sizes, and build name IDs for props,
 * cousins, levels and categories. The static constructor runs first and sets gWork, which every
 * GetLocalString call reads. The instance constructor then builds STRINGS and subscribes to the
 * overworld-start event. That event fills gameplay and ilStats, which the one dynamic entry needs,
 * so that entry cannot be rendered before the first overworld start. Timing helpers count 30
 * frames per second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PMod {
  public partial class PModStrings : SingletonMonoBehaviour<PModStrings> {
    /// <summary>
    /// Shared by all static helpers. It is assigned in the static constructor, and every
    /// GetLocalString overload reads its localKingText and language.
    /// </summary>
    private static GlobalWork gWork;

    /// <summary>
    /// Both stay null until OnOverworldStart runs; only the KG_O_MSC_006 generator reads them.
    /// </summary>
    private PMod.Gameplay.PModGameplay gameplay;
    private PMod.Save.ILStatsSave ilStats;

    /// <summary>
    /// Keyed by string ID. GetString indexes it directly and throws KeyNotFoundException for a
    /// missing key, so use HasStringId first when the ID may be absent.
    /// </summary>
    private Dictionary<string, PModString> STRINGS;

    /// <summary>
    /// At 30 frames per second, one minute is 60 × 30 = 1800 frames.
    /// </summary>
    private const int MINUTE_FRAMES = 1800;
    /// <summary>
    /// One hour is 60 × 1800 = 108000 frames.
    /// </summary>
    private const int HOUR_FRAMES = 108000;

    /// <summary>
    /// Builds the table first and registers for overworld start last. Entries given only English
    /// text fall back to it in every language.
    /// </summary>
    public PModStrings() {
      STRINGS = new Dictionary<string, PModString> {
        [ "PMOD_001" ] = new ConstString( "Sum of ILs", "ベストタイムの合計" ),
        [ "PMOD_002" ] = new ConstString( "Completions", "クリア回数" ),
        [ "PMOD_003" ] = new ConstString( "Attempts", "プレイ回数" ),
        [ "PMOD_004" ] = new ConstString( "Time played", "プレイ時間" ),
        [ "PMOD_005" ] = new ConstString( "Try to beat {0}.", "目標タイム{0}。" ),
        [ "PMOD_006" ] = new ConstString( "Just try your best.", "サッサトヤレヨ。" ),
        [ "PMOD_007" ] = new ConstString( "No splits saved yet.", "区間タイムが無いよ。" ),
        [ "PMOD_008" ] = new ConstString( "This stage has no splits.", "まだデータが無いよ。" ),
        [ "PMOD_009" ] = new ConstString( "Any%" ),
        [ "PMOD_010" ] = new ConstString( "Any% (No Boost)", "ノーブースト" ),
        [ "PMOD_011" ] = new ConstString( "DQ", "ルール違反" ),
        [ "PMOD_012" ] = new ConstString( "boost" ),
        [ "PMOD_013" ] = new ConstString( "??" ),
        [ "PMOD_014" ] = new ConstString( "--" ),
        [ "PMOD_015" ] = new ConstString( "Max Size", "最大サイズ" ),
        [ "PMOD_016" ] = new ConstString( "Max Objects", "最多まきこみ" ),
        [ "PMOD_017" ] = new ConstString( "Min Object Types", "最少まきこみ" ),
        [ "PMOD_018" ] = new ConstString( "1438 (Run 1)" ),
        [ "PMOD_019" ] = new ConstString( "1438 (Run 2)" ),
        [ "PMOD_020" ] = new ConstString( "RBA (Run 1)" ),
        [ "PMOD_021" ] = new ConstString( "RBA (Run 2)" ),
        [ "PMOD_022" ] = new ConstString( "Mod Settings", "MOD設定" ),
        [ "PMOD_023" ] = new ConstString( "Timer Format", "タイマーの表示" ),
        [ "PMOD_024" ] = new ConstString( "Default", "デフォルト" ),
        [ "PMOD_025" ] = new ConstString( "0:00" ),
        [ "PMOD_026" ] = new ConstString( "0:00.0" ),
        [ "PMOD_027" ] = new ConstString( "0:00.00" ),
        [ "PMOD_028" ] = new ConstString( "Categories", "カテゴリ" ),
        [ "PMOD_029" ] = new ConstString( "All", "すべて" ),
        [ "PMOD_030" ] = new ConstString( "1438" ),
        [ "PMOD_031" ] = new ConstString( "1438 (RBA)" ),
        [ "PMOD_032" ] = new ConstString( "Misc", "その他" ),
        [ "PMOD_033" ] = new ConstString( "Run In Background", "バックグラウンドプレイ" ),
        [ "PMOD_034" ] = new ConstString( "Spawn Cousins", "イトコの出現設定" ),
        [ "PMOD_035" ] = new ConstString( "Spawn Presents", "プレゼントの出現設定" ),
        [ "PMOD_036" ] = new ConstString( "King First Messages", "王様の初めてのセリフ" ),
        [ "PMOD_037" ] = new ConstString( "In-game Splits", "区間タイムの表示" ),
        [ "PMOD_038" ] = new ConstString( "Collected objects", "巻き込んだモノ" ),
        [ "PMOD_039" ] = new ConstString( "Any% ({0})" ),
        [ "PMOD_040" ] = new ConstString( "100% ({0})" ),
        [ "PMOD_041" ] = new ConstString( "Ring", "指輪" ),
        [ "PMOD_042" ] = new ConstString( "Last attempt", "前回のタイム" ),
        [ "PMOD_043" ] = new ConstString( "Import PB", "ベストタイム\nのインポート" ),
        [ "PMOD_044" ] = new ConstString( "Confirm import", "OK" ),
        [ "PMOD_045" ] = new ConstString( "PB", "ベストタイム" ),
        [ "PMOD_046" ] = new ConstString( "Cancel import", "キャンセル" ),
        [ "PMOD_047" ] = new ConstString( "{0} collected" ),
        [ "PMOD_048" ] = new ConstString( "Cousin", "イトコ" ),
        [ "PMOD_049" ] = new ConstString( "Katamari Model", "カタマリ" ),
        [ "PMOD_050" ] = new ConstString( "Rubber Ducky" ),
        [ "PMOD_051" ] = new ConstString( "Dreamy Guitar" ),
        [ "PMOD_052" ] = new ConstString( "Splits", "区間タイム" ),
        [ "PMOD_053" ] = new ConstString( "Random", "ランダム" ),
        [ "PMOD_054" ] = new ConstString( "Best scores", "ベストスコア" ),
        [ "PMOD_055" ] = new ConstString( "Total", "合計タイム" ),
        [ "PMOD_056" ] = new ConstString( "Average", "平均タイム" ),
        [ "PMOD_057" ] = new ConstString( "Recent scores", "最近のタイム" ),
        [ "PMOD_058" ] = new ConstString( "WANDA WANDA", "WANDA WANDA" ),
        [ "PMOD_059" ] = new ConstString( "Katamari March Damacy", "塊マーチ魂" ),
        [ "PMOD_060" ] = new ConstString( "Gameplay BGM", "BGM" ),
        [ "PMOD_061" ] = new ConstString( "Endless", "エンドレス" ),
        [ "PMOD_062" ] = new ConstString( "Force Initial RNG", "乱数の固定" ),
        [ "PMOD_063" ] = new ConstString( "Rerecords", "ステートのロード数" ),
        [ "PMOD_064" ] = new ConstString( "25th Score", "一番遅いPB" ),
        [ "PMOD_065" ] = new ConstString( "Any% (Keyboard)", "Any% (キーボード)" ),
        [ "PMOD_066" ] = new ConstString( "Category" ),
        [ "PMOD_067" ] = new ConstString( "Run 1" ),
        [ "PMOD_068" ] = new ConstString( "Guided" ),
        [ "PMOD_069" ] = new ConstString( "Misc Cows/Bears" ),
        [ "PMOD_070" ] = new ConstString( "Challenges" ),
        [ "PMOD_071" ] = new ConstString( "State saved" ),
        [ "PMOD_072" ] = new ConstString( "State locked" ),
        [ "PMOD_073" ] = new ConstString( "State unlocked" ),
        [ "PMOD_074" ] = new ConstString( "Any% (Hidden)" ),
        [ "PMOD_075" ] = new ConstString( "Any% (POV)" ),
        [ "PMOD_076" ] = new ConstString( "GUN" ),
        [ "PMOD_077" ] = new ConstString( "Overworld BGM" ),
        [ "PMOD_078" ] = new ConstString( "Categories (Toggle with X)" ),
        [ "PMOD_079" ] = new ConstString( "Overall" ),
        [ "PMOD_080" ] = new ConstString( "Faster Attempts" ),
        [ "PMOD_081" ] = new ConstString( "Player" ),
        [ "PMOD_082" ] = new ConstString( "Level" ),
        [ "PMOD_083" ] = new ConstString( "Score" ),
        [ "PMOD_084" ] = new ConstString( "Duration" ),
        [ "PMOD_085" ] = new ConstString( "Date" ),
        [ "PMOD_086" ] = new ConstString( "Comment" ),
        [ "PMOD_087" ] = new ConstString( "DNF" ),
        [ "PMOD_088" ] = new ConstString( "100%" ),
        [ "PMOD_089" ] = new ConstString( "Locked" ),
        [ "PMOD_090" ] = new ConstString( "Confirm" ),
        [ "PMOD_091" ] = new ConstString( "Play" ),
        [ "PMOD_092" ] = new ConstString( "Lock" ),
        [ "PMOD_093" ] = new ConstString( "Open folder" ),
        [ "PMOD_094" ] = new ConstString( "Delete unlocked" ),
        [ "PMOD_095" ] = new ConstString( "RECORDINGS" ),
        [ "PMOD_096" ] = new ConstString( "Autosave: {0}" ),
        [ "PMOD_097" ] = new ConstString( "All" ),
        [ "PMOD_098" ] = new ConstString( "None" ),
        [ "PMOD_099" ] = new ConstString( "Recording: {0}" ),
        [ "PMOD_100" ] = new ConstString( "Set comment" ),
        [ "PMOD_101" ] = new ConstString( "Download URL" ),
        [ "PMOD_102" ] = new ConstString( "Player: {0}" ),
        [ "PMOD_103" ] = new ConstString( "Initial RNG", "乱数の固定" ),
        [ "PMOD_104" ] = new ConstString( "Never Huff" ),
        [ "PMOD_105" ] = new ConstString( "Slow Camera" ),
        [ "PMOD_106" ] = new ConstString( "Drive Mode" ),
        [ "PMOD_107" ] = new ConstString( "Spinning Camera" ),
        [ "PMOD_108" ] = new ConstString( "Set name" ),
        [ "PMOD_109" ] = new ConstString( "Unlock" ),
        [ "PMOD_110" ] = new ConstString( "Any% (Drive)" ),
        [ "PMOD_111" ] = new ConstString( "Downloaded recording" ),
        [ "PMOD_112" ] = new ConstString( "Error: no URL on clipboard" ),
        [ "PMOD_113" ] = new ConstString( "Error: recording already exists" ),
        [ "PMOD_114" ] = new ConstString( "Delete" ),
        [ "PMOD_115" ] = new ConstString( "Error: URL isn't replay file" ),
        [ "PMOD_116" ] = new ConstString( "Mods" ),
        [ "PMOD_117" ] = new ConstString( "Save last" ),
        [ "PMOD_118" ] = new ConstString( "Player: {0}" ),
        [ "PMOD_119" ] = new ConstString( "Cringe" ),
        [ "PMOD_120" ] = new ConstString( "Hidden" ),
        [ "PMOD_121" ] = new ConstString( "Void" ),
        [ "PMOD_122" ] = new ConstString( "Any% (Void)" ),
        [ "PMOD_TAG_001" ] = new ConstString( "198" ),
        [ "PMOD_TAG_002" ] = new ConstString( "980" ),
        [ "PMOD_TAG_003" ] = new ConstString( "{0} Posts" ),
        [ "PMOD_TAG_004" ] = new ConstString( "{0} Points" ),
        [ "PMOD_TAG_005" ] = new ConstString( "Bamboo" ),
        [ "PMOD_TAG_006" ] = new ConstString( "Big" ),
        [ "PMOD_TAG_007" ] = new ConstString( "Bird" ),
        [ "PMOD_TAG_008" ] = new ConstString( "Black Bag" ),
        [ "PMOD_TAG_009" ] = new ConstString( "Blue" ),
        [ "PMOD_TAG_010" ] = new ConstString( "Blue Shirt" ),
        [ "PMOD_TAG_011" ] = new ConstString( "Bottle" ),
        [ "PMOD_TAG_012" ] = new ConstString( "Brown" ),
        [ "PMOD_TAG_013" ] = new ConstString( "Brown Bag" ),
        [ "PMOD_TAG_014" ] = new ConstString( "Brown Shirt" ),
        [ "PMOD_TAG_015" ] = new ConstString( "Building" ),
        [ "PMOD_TAG_016" ] = new ConstString( "Can" ),
        [ "PMOD_TAG_017" ] = new ConstString( "Chair" ),
        [ "PMOD_TAG_018" ] = new ConstString( "Drum" ),
        [ "PMOD_TAG_019" ] = new ConstString( "Fish" ),
        [ "PMOD_TAG_020" ] = new ConstString( "Flat" ),
        [ "PMOD_TAG_021" ] = new ConstString( "Flute" ),
        [ "PMOD_TAG_022" ] = new ConstString( "Food" ),
        [ "PMOD_TAG_023" ] = new ConstString( "Green" ),
        [ "PMOD_TAG_024" ] = new ConstString( "Grey" ),
        [ "PMOD_TAG_025" ] = new ConstString( "Meat" ),
        [ "PMOD_TAG_026" ] = new ConstString( "Orange" ),
        [ "PMOD_TAG_028" ] = new ConstString( "Plant" ),
        [ "PMOD_TAG_029" ] = new ConstString( "Red" ),
        [ "PMOD_TAG_031" ] = new ConstString( "Sign" ),
        [ "PMOD_TAG_032" ] = new ConstString( "Small" ),
        [ "PMOD_TAG_033" ] = new ConstString( "Solid" ),
        [ "PMOD_TAG_034" ] = new ConstString( "Striped" ),
        [ "PMOD_TAG_035" ] = new ConstString( "Yellow" ),
        [ "PMOD_TAG_036" ] = new ConstString( "館" ),
        [ "PMOD_TAG_037" ] = new ConstString( "お" ),
        [ "PMOD_TAG_038" ] = new ConstString( "ケ" ),
        [ "PMOD_TAG_039" ] = new ConstString( "し" ),
        [ "PMOD_TAG_040" ] = new ConstString( "ち" ),
        [ "PMOD_TAG_041" ] = new ConstString( "み" ),
        [ "PMOD_TAG_042" ] = new ConstString( "中" ),
        [ "PMOD_TAG_043" ] = new ConstString( "学" ),
        [ "PMOD_TAG_044" ] = new ConstString( "旅" ),
        [ "PMOD_TAG_045" ] = new ConstString( "發" ),
        [ "KG_O_MSC_006" ] = new DynamicString(
          new string[] { "PMOD_005", "PMOD_006" },
          roots => {
            // gameplay and ilStats are null until OnOverworldStart, so rendering this entry
            // earlier throws NullReferenceException. With a PB, roots[0] (PMOD_005 in the
            // requested language) has its {0} filled with the PB string wrapped in "{#6}" and
            // "{#0}"; without one, roots[1] (PMOD_006) is returned.
            var runId = gameplay.ActiveRunID().StatRunID();
            return ilStats.HasPB( runId ) ? string.Format( roots[0], "{#6}" + ilStats.PBString( runId ) + "{#0}" ) : roots[1];
          }
        ),
      };

      EventBus.Instance.On( STARTS_MOVER_EVENT.OVERWORLD_START, GetType().ToString(), 100, OnOverworldStart );
    }

    /// <summary>
    /// Only the first call assigns; later overworld starts keep the instances already cached.
    /// </summary>
    public void OnOverworldStart( StartsMover startsMover ) {
      if ( gameplay == null ) {
        gameplay = PMod.Gameplay.PModGameplay.Instance;
        ilStats = PMod.Save.ILStatsSave.Instance;
      }
    }

    public bool HasStringId( string id ) {
      return STRINGS.ContainsKey( id );
    }

    /// <summary>
    /// Resolves through the entry's own GetLocaliseText, so a ConstString without the requested
    /// language yields English.
    /// </summary>
    public string GetString( string id, int lang ) {
      return STRINGS[ id ].GetLocaliseText( lang );
    }

    /// <summary>
    /// true maps to UI_PRN_031 and false to UI_PRN_032, resolved in the current language.
    /// </summary>
    public static string GetOnOffString( bool status ) {
      return GetLocalString( status ? "UI_PRN_031" : "UI_PRN_032" );
    }

    public static string GetLocalString( string stringID, int lang ) {
      return gWork.localKingText.GetLocaliseText( stringID, lang );
    }

    /// <summary>
    /// Reads gWork.language at each call, so the result follows the language in effect at that
    /// moment.
    /// </summary>
    public static string GetLocalString( string stringID ) {
      return gWork.localKingText.GetLocaliseText( stringID, (int)gWork.language );
    }

    /// <summary>
    /// Uses hundredths, so 45 frames gives "1.50".
    /// </summary>
    public static string ConvertFramesToString( int frames ) {
      return ConvertFramesToString( frames, TIMER_FORMAT_TAG.HUNDREDTHS );
    }

    /// <summary>
    /// Only Back is renamed, to "Select"; every other key uses its enum name.
    /// </summary>
    public static string KeyMapToString( MyGame.InputStatus.KeyMap key ) {
      return key == MyGame.InputStatus.KeyMap.Back ? "Select" : key.ToString();
    }

    /// <summary>
    /// Splits frames into minutes and leftover frames, then scales the leftover to the chosen
    /// precision with integer division, which truncates. For example, in hundredths 3723 frames
    /// gives 2 minutes and 123 frames, then 123*100/30 = 410, which is 4.10 seconds, so "2:04.10".
    /// ConvertFramesToDelta passes an absolute value and adds the sign itself.
    /// </summary>
    public static string ConvertFramesToString( int frames, TIMER_FORMAT_TAG format ) {
      int minutes = frames / MINUTE_FRAMES;
      // Truncated in whole frames before any division, so 21 frames gives exactly 0.70.
      int secondFrames = frames % MINUTE_FRAMES;
      double seconds;
      string formatPrecision = "";

      if ( format == TIMER_FORMAT_TAG.SECONDS ) {
        // Integer division happens before the conversion to double, so 59 frames shows as "1", not
        // "2".
        seconds = secondFrames / 30;
        formatPrecision = "";
      } else if ( format == TIMER_FORMAT_TAG.TENTHS ) {
        // For example, 29 frames gives 290/30 = 9, so 0.9.
        seconds = secondFrames * 10 / 30 / 10.0;
        formatPrecision = ".0";
      } else {
        formatPrecision = ".00";
        seconds = secondFrames * 100 / 30 / 100.0;
      }

      // Seconds get a leading zero only when a minutes field is printed before them, e.g. "4.10"
      // alone but "2:04.10".
      string secondsFormat = ( minutes > 0 ? "00" : "0" ) + formatPrecision;
      string secStr = seconds.ToString( secondsFormat );
      // For example, 110000 frames gives 61 minutes and 200 frames. That is 1 hour with minutes
      // reduced to 1, so "1:01:06.66".
      int hours = minutes / 60;

      if ( hours > 0 ) {
        minutes %= 60;
        return hours + ":" + minutes.ToString( "00" ) + ":" + secStr;
      }

      if ( minutes > 0 ) {
        return minutes + ":" + secStr;
      }

      return secStr;
    }

    /// <summary>
    /// Shows whole seconds only, truncated. For example, 112000 frames gives 1 hour with 4000
    /// frames left, then 2 minutes and 400/30 = 13 seconds, so "1:02:13"; 2000 frames gives "1:06".
    /// Minutes get two digits only after an hour field.
    /// </summary>
    public static string ConvertFramesToPlaytimeString( int frames ) {
      string str = "";

      if ( frames >= HOUR_FRAMES ) {
        int hours = frames / HOUR_FRAMES;
        frames %= HOUR_FRAMES;
        str += string.Format( "{0}:", hours );
      }

      int minutes = frames / MINUTE_FRAMES;
      int seconds = ( frames % MINUTE_FRAMES ) / 30;
      string minStr = minutes.ToString( str == "" ? "0" : "00" );
      str += minStr + ":" + seconds.ToString("00");
      return str;
    }

    /// <summary>
    /// Pads a short time with zeroed fields. For example, 600 frames formats as "20.00", gains
    /// "00:" for being under a minute and again for being under an hour, giving "00:00:20.00".
    /// </summary>
    public static string ConvertFramesToSpreadsheetString( int frames ) {
      string str = ConvertFramesToString( frames );

      if ( frames < MINUTE_FRAMES ) {
        str = string.Format( "00:{0}", str );
      }

      if ( frames < HOUR_FRAMES ) {
        str = string.Format( "00:{0}", str );
      }

      return str;
    }

    /// <summary>
    /// Accepts at most one colon and reads the part before it as minutes. For example, "1:30.5"
    /// gives 1*1800 + 915 = 2715 frames.
    /// </summary>
    public static int ConvertStringToFrames( string str ) {
      int minutes = 0;

      // Without a colon the whole string is read as seconds, e.g. "2.5" gives 75 frames.
      if ( str.Contains( ":" ) ) {
        int idx = str.IndexOf( ':' );
        minutes = int.Parse( str.Substring( 0, idx ) );
        str = str.Substring( idx + 1 );
      }

      // Rounds to the nearest frame. int.Parse and float.Parse throw FormatException on text they
      // cannot read, and float.Parse uses the current culture's decimal separator.
      int frames = ( int )Math.Round( float.Parse( str ) * 30f );
      return ( minutes * MINUTE_FRAMES ) + frames;
    }

    /// <summary>
    /// Negative frames get "-" and a green shade, positive frames "+" and a red shade, and zero "="
    /// in grey; gainedTime chooses which green or red. For example, -45 with gainedTime true gives
    /// "-1.50" in Colors.GREEN.
    /// </summary>
    public static string ConvertFramesToDelta( int frames, bool gainedTime = true ) {
      string str = ConvertFramesToString( Math.Abs( frames ) );
      string sign;
      string color;

      switch ( Math.Sign( frames ) ) {
        case -1:
          sign = "-";
          color = gainedTime ? Colors.GREEN : Colors.LIGHT_GREEN;
          break;
        case 1:
          sign = "+";
          color = gainedTime ? Colors.LIGHT_RED : Colors.RED;
          break;
        default:
          sign = "=";
          color = Colors.GREY;
          break;
      }

      return AddColor( color, sign + str );
    }

    /// <summary>
    /// For example, 250 gives "2m50cm", 300 gives "3m", 45 gives "45cm" and 0 gives "0cm". The
    /// centimetre part is not zero-padded, so 205 gives "2m5cm".
    /// </summary>
    public static string CmToString( int cm ) {
      int meters = cm / 100;
      cm %= 100;
      string str;

      if ( meters > 0 && cm == 0 ) {
        str = string.Format( "{0}m", meters );
      } else if ( meters > 0 ) {
        str = string.Format( "{0}m{1}cm", meters, cm );
      } else {
        str = string.Format( "{0}cm", cm );
      }

      return str;
    }

    public static string MmToString( int mm ) {
      return StringHelper.ConvertSizeToStringNoSize( StringHelper.GetDiplayKatariSizeUnit( mm ) );
    }

    /// <summary>
    /// Every group in the pattern is optional, so it also matches an empty string, which the length
    /// check rejects. Units must appear in the order m, cm, mm, so "5cm1m" returns null.
    /// Centimetres may have at most two digits and millimetres one. For example, "1m5cm3mm" gives
    /// 100 + 5 + 0.3 = 105.3.
    /// </summary>
    public static float? SizeStringToCm( string str ) {
      var cm = 0f;
      var match = Regex.Match( str, @"^(?:(?:(\d+)m)?(?:(\d+)cm)?(?:(\d+)mm)?)$" );
      string num;

      if ( str.Length == 0 || !match.Success ) {
        return null;
      }

      num = match.Groups[ 1 ].Value;

      if ( num != "" ) {
        cm += int.Parse( num ) * 100;
      }

      num = match.Groups[ 2 ].Value;

      if ( num != "" ) {
        if ( num.Length > 2 ) {
          return null;
        }

        cm += int.Parse( num );
      }

      num = match.Groups[ 3 ].Value;

      if ( num != "" ) {
        if ( num.Length > 1 ) {
          return null;
        }

        cm += int.Parse( num ) * .1f;
      }

      return cm;
    }

    /// <summary>
    /// Wraps text in a Unity rich-text color tag, e.g. ("red", "x") gives
    /// "&lt;color=red&gt;x&lt;/color&gt;".
    /// </summary>
    public static string AddColor( string color, string text ) {
      return string.Format( "<color={0}>{1}</color>", color, text );
    }

    /// <summary>
    /// A missing mission gives the literal "???", not a localised string.
    /// </summary>
    public static string GetLocalMissionName( DefineEnum.GAMEINFO_MIS mission ) {
      return levelNameStringIDs.ContainsKey( mission ) ? GetLocalString( levelNameStringIDs[ mission ] ) : "???";
    }

    public static string GetLocalCategoryBaseName( PMod.Category.CATEGORY_TAG category ) {
      return PMod.Category.CategoryHelper.GetCategoryInstance( category ).GetBaseName();
    }

    /// <summary>
    /// Returns "???" when CategoryHelper has no instance for the category.
    /// </summary>
    public static string GetLocalCategoryName( RunID runId ) {
      var category = PMod.Category.CategoryHelper.GetCategoryInstance( runId.category );
      return category == null ? "???" : category.GetName( runId );
    }

    public static string GetCategoryGroupNameId( PMod.Category.CATEGORY_GROUP_TAG categoryGroup ) {
      string code;
      // An unmapped group leaves code null, so the method returns null.
      CATEGORY_GROUP_STRING_IDS.TryGetValue( categoryGroup, out code );
      return code;
    }

    /// <summary>
    /// Joins the mission and category names as "mission: category"; either part may be "???".
    /// </summary>
    public static string GetLocalRunIDName( RunID runId ) {
      return string.Format( "{0}: {1}", GetLocalMissionName( runId.mission ), GetLocalCategoryName( runId ) );
    }

    /// <summary>
    /// Non-negative indexes become 1-based, four-digit OT_OBJ IDs, e.g. 956 gives "OT_OBJ_0957".
    /// Negative indexes name union object types, and an unknown union falls back to "PMOD_013".
    /// </summary>
    public static string GetPropNameStringID( int u16MonoNameIndex ) {
      if ( u16MonoNameIndex >= 0 ) {
        const string OT_OBJ = "OT_OBJ_{0}";
        var extendedPropId = u16MonoNameIndex + 1; // 0 -> 0001
        return string.Format( OT_OBJ, extendedPropId.ToString( "0000" ) );
      } else {
        var union = PMod.Category.UnionObjectTypes.GetUnion( u16MonoNameIndex );
        return union == null ? "PMOD_013" : union.Value.nameId;
      }
    }

    public static string GetLocalPropName( int u16MonoNameIndex ) {
      return GetLocalString( GetPropNameStringID( u16MonoNameIndex ) );
    }

    /// <summary>
    /// RANDOM is checked first and maps to PMOD_053. Any other cousin is offset by 2 and padded to
    /// three digits, so value 1 gives "OT_KNG_003".
    /// </summary>
    public static string GetCousinNameId( PMod.Save.COUSIN_TAG cousin ) {
      return cousin == PMod.Save.COUSIN_TAG.RANDOM ? "PMOD_053" : string.Format( "OT_KNG_{0:D3}", (int)cousin + 2 );
    }

    public static string GetKatamariModelNameId( PMod.Save.KATAMARI_MODEL_TAG model ) {
      switch ( model ) {
        case PMod.Save.KATAMARI_MODEL_TAG.DEFAULT:
          return "PMOD_024";
        case PMod.Save.KATAMARI_MODEL_TAG.RANDOM:
          return "PMOD_053";
        case PMod.Save.KATAMARI_MODEL_TAG.MARCY:
          return GetCousinNameId( PMod.Save.COUSIN_TAG.MARCY );
        case PMod.Save.KATAMARI_MODEL_TAG.KURO:
          return GetCousinNameId( PMod.Save.COUSIN_TAG.KURO );
        default:
          // Any other model value is cast to a mission and must be a key of levelNameStringIDs;
          // otherwise the lookup throws KeyNotFoundException.
          return levelNameStringIDs[ (DefineEnum.GAMEINFO_MIS)model ];
      }
    }

    /// <summary>
    /// Calls ToString on each item and joins the results, e.g. {1, 2, 3} gives "1, 2, 3".
    /// </summary>
    public static string ListToString<T>( IEnumerable<T> items, string separator = ", " ) {
      return string.Join( separator, items.Select( i => i.ToString() ).ToArray() );
    }
  }
}
