/*
 * Converts between a media item's properties and its file path using patterns such as
 * <Artist>\<Title>, where each angle-bracketed name is an item property. GetPathFromProperties
 * fills the placeholders to build a path. SetPropertiesFromPath turns the same pattern into a
 * regular expression and reads the values back out of the current storage path. The default arrays
 * supply patterns per item type, and TranslateFilenamePattern swaps placeholder names between
 * reference and translated forms. UpdateFromFile refreshes an item from the values read out of its
 * file, and every method taking an item throws InvalidMediaType unless it has file storage.
 */
namespace BraviVia.MediaServer
{
  using System;
  using System.IO;
  using System.Collections;
  using System.Text.RegularExpressions;
  using BraviVia.QUASL;

  public class MediaItemHelper
  {
    /// <summary>
    /// Audio patterns run from the most to the least nested; none carries an extension, so the path
    /// methods append the storage file's extension.
    /// </summary>
    public static string[] DefaultFilenamePatternsAudio =
    {
      @"<Artist>\<Album>\<SubContainerIndex> - <Artist> - <Title>",
      @"<Artist>\<Album>\<SubContainerIndex> - <Title>",
      @"<Artist>\<Album>\<Artist> - <Title>",
      @"<Artist>\<Album>\<Title>",
      @"<Album>\<SubContainerIndex> - <Artist> - <Title>",
      @"<Album>\<Artist> - <Title>",
      @"<SubContainerIndex> - <Artist> - <Title>",
      @"<Artist> - <Title>",
      @"<Title>"
    };

    public static string[] DefaultFilenamePatternsVideo =
    {
      @"<Genre>\<Grouping>\<Title>",
      @"<Genre>\<Title>",
      @"<Title>"
    };

    public static string[] DefaultFilenamePatternsImage =
    {
      @"<Album>\<Title>",
      @"<CreationDate>\<Title>",
      @"<Title>"
    };

    static public void UpdateFromFile(IPMediaItem item, bool updateDB)
    {
      IPPropertiesBase prop = (IPPropertiesBase)item;

      if (prop.StorageType != StorageTypes.File)
      {
        throw new MediaServerException(MediaServerResult.InvalidMediaType);
      }

      // Two fresh items are compared: one filled from the file and one left at its defaults.
      IPMediaItem readItem = item.MediaContext.CreateMediaFromFile(prop.StoragePath);
      IPMediaItem dummyItem = (IPMediaItem)item.MediaContext.CreateItem(item.ItemType);

      System.Reflection.PropertyInfo[] piInfo = item.GetType().GetProperties();
      foreach (System.Reflection.PropertyInfo pi in piInfo)
      {
        if (pi.CanWrite)
        {
          object dummyProperty = dummyItem.GetProperty(pi.Name);
          object readProperty = readItem.GetProperty(pi.Name);
          // A writable property is copied only when the file's value differs from the blank item's
          // value; for example, when the value read for Album equals the blank item's Album, the
          // item keeps its current Album.
          if (!Object.Equals(dummyProperty, readProperty))
          {
            item.SetProperty(pi.Name, readProperty);
          }
        }
      }

      // The file was just read, so the item is no longer flagged as broken.
      prop.Info &= ~InfoFlags.StorageBroken;
      ((IPPropertiesPrivate)item).DBLastSyncedDate = System.DateTime.UtcNow;

      // With updateDB false the new values and the sync date stay in memory until the caller saves
      // the item.
      if (updateDB == true)
      {
        item.UpdateDB(false);
      }
    }

    /// <summary>
    /// Returns the shared static array itself, so changing an element changes the default for every
    /// later caller; types other than audio, video and image get null.
    /// </summary>
    public static string[] DefaultFilenamePatterns(ItemTypes type)
    {
      if (type == ItemTypes.Audio)
      {
        return DefaultFilenamePatternsAudio;
      }
      else if (type == ItemTypes.Video)
      {
        return DefaultFilenamePatternsVideo;
      }
      else if (type == ItemTypes.Image)
      {
        return DefaultFilenamePatternsImage;
      }

      return null;
    }

    public static string GetPathFromProperties(string pattern, IPMediaItem item)
    {
      IPPropertiesBase prop = (IPPropertiesBase)item;

      if (prop.StorageType != StorageTypes.File)
      {
        throw new MediaServerException(MediaServerResult.InvalidMediaType);
      }

      // Placeholder names are letters and dots only.
      MatchCollection matches = Regex.Matches(pattern, "<[a-zA-Z.]+>", RegexOptions.None);
      char[] trimChars = { '<', '>' };
      char[] replaceChars = { '\\', '/', ':', '*', '?', '\"', '<', '>', '|' };
      // Whether the pattern itself ends in an extension; a value put in below may hold a dot.
      bool hasExtension = Path.HasExtension(Regex.Replace(pattern, "<[a-zA-Z.]+>", "x"));

      for (int i = 0; i < matches.Count; i++)
      {
        string toReplace = matches[i].Value;

        object oVal = item.GetProperty(toReplace.Trim(trimChars));

        // Characters not allowed in file names, including both path separators, become spaces, so
        // a value can't add directory levels: a title A/B: Live becomes A B  Live.
        string toReplaceWith = oVal.ToString();
        foreach (char c in replaceChars)
        {
          toReplaceWith = toReplaceWith.Replace(c, ' ');
        }

        // String.Replace swaps every occurrence, so a name used twice is filled on its first match
        // and the later match finds nothing left to replace.
        pattern = pattern.Replace(toReplace, toReplaceWith);
      }

      // append the file name if its missing in the pattern
      if (!hasExtension)
      {
        // <Artist>\<Title> with a storage path ending in song.mp3 gains .mp3; the extension comes
        // from the current storage path, not from a property.
        pattern += Path.GetExtension(prop.StoragePath);
      }

      // convert relative path to absolute path
      // because relative paths have no effect on the server application
      if (!Path.IsPathRooted(pattern))
      {
        // Path.GetFullPath resolves a relative result against the process's current directory.
        pattern = Path.GetFullPath(pattern);
      }

      return pattern;
    }

    public static void SetPathFromProperties(string pattern, IPMediaItem item)
    {
      IPPropertiesBase prop = (IPPropertiesBase)item;

      if (prop.StorageType != StorageTypes.File)
      {
        throw new MediaServerException(MediaServerResult.InvalidMediaType);
      }

      prop.StoragePath = GetPathFromProperties(pattern, item);
    }

    public static void SetPropertiesFromPath(string pattern, IPMediaItem item)
    {
      IPPropertiesBase prop = (IPPropertiesBase)item;

      if (prop.StorageType != StorageTypes.File)
      {
        throw new MediaServerException(MediaServerResult.InvalidMediaType);
      }

      // Brackets become spaces only for these two checks, so the tests read the pattern as an
      // ordinary path; the pattern itself keeps them.
      string testPath = pattern.Replace('<', ' ').Replace('>', ' ');
      // check if the extension is missing
      if (!Path.HasExtension(testPath))
      {
        pattern += Path.GetExtension(prop.StoragePath);
      }
      // check if there's a drive letter
      if (!Path.IsPathRooted(testPath))
      {
        // so let's build a little dummy and cut it later,
        // because System.String.Split doesn't work without it
        pattern = @"<Dummy>\" + pattern;
      }

      // replace special chars with regex values
      char[] replaceChars = { '$', '^', '\\', '+', '{', '}', '(', ')', '[', ']', '|' };
      // Escaping runs before placeholders become groups, so the groups' parentheses and brackets
      // stay unescaped; index + 2 steps past the inserted backslash and the escaped character,
      // turning <Dummy>\<Title> into <Dummy>\\<Title>.
      int index = pattern.IndexOfAny(replaceChars, 0);
      while (index >= 0)
      {
        pattern = pattern.Insert(index, "\\");
        index = pattern.IndexOfAny(replaceChars, index + 2);
      }

      // replace <> props with regex values
      MatchCollection matches = Regex.Matches(pattern, "<[a-zA-Z.]+>", RegexOptions.None);
      System.Type itemType = item.GetType();
      System.Reflection.PropertyInfo pi;
      char[] trimChars = { '<', '>' };
      for (int i = 0; i < matches.Count; i++)
      {
        string toReplace = matches[i].Value;

        pi = itemType.GetProperty(toReplace.Trim(trimChars));
        // Integer properties match digits only, all others one or more of any character, so
        // <Dummy>\\<Artist>\\<Title>.mp3 becomes (.+)\\(.+)\\(.+).mp3.
        if (pi != null && pi.PropertyType == typeof(int))
        {
          pattern = pattern.Replace(toReplace, "([0-9]+)");
        }
        else
        {
          pattern = pattern.Replace(toReplace, "(.+)");
        }
      }

      // build our own little no backslash following version of Split
      string fullPath = prop.StoragePath;

      // Regex.Split puts each captured group between the text before and after the match, so a
      // match spanning the whole path gives an empty string, one entry per group and another empty
      // string: N placeholders yield N + 2 parts, while an unmatched path comes back as one part
      // and fails the check.
      string[] parts = Regex.Split(fullPath, pattern, RegexOptions.None);
      if (matches.Count != parts.Length - 2)
      {
        throw new MediaServerException(MediaServerResult.Failed);
      }
      
      // Groups are numbered left to right like the placeholder matches, so parts[i + 1] belongs to
      // matches[i]; a leading Dummy placeholder takes the directories in front of the pattern.
      for (int i = 0; i < parts.Length - 2; i++)
      {
        string sPropName = matches[i].Value;
        string toReplaceWith = parts[i+1];

        item.SetProperty(sPropName.Trim(trimChars), toReplaceWith);
      }
    }

    /// <summary>
    /// Lists each placeholder name once, in order of first appearance:
    /// &lt;Artist&gt;\&lt;Album&gt;\&lt;Artist&gt; - &lt;Title&gt; gives Artist, Album, Title.
    /// </summary>
    public static string[] GetPropertyNamesFromPatttern(string pattern)
    {
      ArrayList names = new ArrayList();

      MatchCollection matches = Regex.Matches(pattern, "<[a-zA-Z.]+>", RegexOptions.None);
      char[] trimChars = { '<', '>' };
      for (int i = 0; i < matches.Count; i++)
      {
        string name = matches[i].Value.Trim(trimChars);
        if (!names.Contains(name))
        {
          names.Add(name);
        }
      }

      return (string[])names.ToArray(typeof(string));
    }

    /// <summary>
    /// For every property of IPPropertiesTags, swaps &lt;Name&gt; with &lt;translation of
    /// IPPropertiesTags.Name&gt;; toReference true turns translated names back into property names,
    /// false does the reverse.
    /// </summary>
    static public string TranslateFilenamePattern(string pattern, ItemTypes itemType, bool toReference)
    {
      System.Type type = typeof(IPPropertiesTags);
      System.Reflection.PropertyInfo[] pis = type.GetProperties();
      
      foreach (System.Reflection.PropertyInfo pi in pis)
      {
        string refStr = String.Format("<{0}>", pi.Name);
        String transStr = String.Format("<{0}>", Translator.theTranslator.Translate("IPPropertiesTags" + "." + pi.Name, itemType));

        pattern = toReference ? pattern.Replace(transStr, refStr) : pattern.Replace(refStr, transStr);
      }

      return pattern;
    }
  }
}
