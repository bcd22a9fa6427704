using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Talnotix.ClientCommunication.Contract;
using Talnotix.Shared;

namespace Talnotix.Common.Utilities;

/// <summary>
/// Описание пути к объекту файловой системы.
/// </summary>
[DebuggerDisplay("{Value}")]
public class EntryPath
{
    /// <summary>
    /// Нормальный разделитель имен объектов (директорий) в пути.
    /// </summary>
    public const char GoodSeparatorChar = '/';

    /// <summary>
    /// Правильный корневой каталог.
    /// </summary>
    public const string GoodRootPath = "/";

    /// <summary>
    /// Правильное представление пути.
    /// </summary>
    private readonly string m_Value;

    /// <summary>
    /// Возможные разделители имен объектов (директорий) в пути.
    /// Для Windows нормальным является обратный слеш, а в некоторых других системах - прямой.
    /// </summary>
    private static readonly char[] m_Separators = { '/', '\\' };


    /// <summary>
    /// Компаратор путей.
    /// Должен использоваться всегда для сравнения путей объектов файловой системы.
    /// </summary>
    public static readonly StringComparer Comparer = StringComparer.OrdinalIgnoreCase;

    /// <summary>
    /// Символы "*", "?" и "|", наличие которых в маске делает ее сложной.
    /// </summary>
    private static readonly char[] m_MaskSpecialChars = { '*', '?', '|' };

    /// <summary>
    /// Недопустимые в именах объектов символы Windows (кроме "*" и "?"), разделяющие маски на любой платформе.
    /// </summary>
    private static readonly char[] m_MaskSeparators =
        Enumerable.Range(0, 32).Select(static c => (char)c).Concat(['"', '<', '>', '|', ':', '\\', '/']).ToArray();

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="EntryPath"/>.
    /// </summary>
    /// <param name="path">Путь.</param>
    [DebuggerStepThrough]
    public EntryPath(string path)
    {
        m_Value = NormalizePath(path);
    }


    #region Implicit cast
    private string Value => m_Value;

    public static implicit operator string(EntryPath path)
    {
        return path?.Value;
    }

    public static implicit operator EntryPath(string path)
    {
        return path != null ? new EntryPath(path) : null;
    }
    #endregion

    #region Methods

    /// <summary>
    /// Корректирует путь, задавая правильный символ-разделитель имен элементов и добавляя слеш в начале.
    /// </summary>
    /// <param name="path">Путь.</param>
    /// <returns>Нормализованный путь.</returns>
    /// <exception cref="System.ArgumentNullException">Если <paramref name="path"/> равняется <c>null</c>.</exception>
    public static string NormalizePath(string path)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));
        // Surrounding whitespace is dropped first, so an all-blank path becomes the root "/".
        path = path.Trim();
        if (path.Length == 0)
            return GoodRootPath;
        var chars = new char[path.Length];
        for (var i = 0; i < path.Length; i++)
            chars[i] = path[i] is '/' or '\\' ? GoodSeparatorChar : path[i];
        path = new string(chars);
        // A relative path is made absolute: "a/b" becomes "/a/b".
        if (path[0] != GoodSeparatorChar)
            path = GoodRootPath + path;
        // The regex runs only when a doubled slash is actually present, so most paths avoid it;
        // "//a///b" becomes "/a/b".
        for (var i = path.Length - 2; i >= 0; i--)
            if (path[i] == GoodSeparatorChar && path[i + 1] == GoodSeparatorChar)
            {
                path = Regex.Replace(path, @"/+", GoodRootPath);
                break;
            }

        // A lone "/" is returned as is so the trailing-slash trim below cannot leave an empty
        // string.
        if (path.Length == 1)
            return path;
        // Only one trailing slash is removed, which is enough because runs were collapsed above:
        // "/a/b/" becomes "/a/b".
        if (path[path.Length - 1] == GoodSeparatorChar)
            path = path.Substring(0, path.Length - 1);
        return path;
    }

    /// <summary>
    /// Возвращает значение, показывающее, является ли данный экземпляр корневым каталогом.
    /// </summary>
    /// <returns>TRUE - если данный экземпляр корневой каталог.</returns>
    public bool IsRoot()
    {
        return IsRoot(Value);
    }

    /// <summary>
    /// Возвращает путь к родительскому объекту.
    /// </summary>
    /// <returns>Путь к родительскому объекту.</returns>
    /// <exception cref="System.ArgumentException">Если данный экземпляр не является корневым, но у него нет родителя.</exception>
    public EntryPath GetParent()
    {
        // Value is always normalized and starts with '/', so pos is never negative here and the
        // root "/" yields itself.
        var pos = Value.LastIndexOf(GoodSeparatorChar);
        if (pos < 0)
            throw new ArgumentException("Entry doesn't have a parent");
        // A separator at index 0 means a top-level entry, whose parent is the root: "/a" gives
        // "/", "/a/b" gives "/a".
        return pos == 0 ? new EntryPath(GoodRootPath) : new EntryPath(Value.Substring(0, pos));
    }

    /// <summary>
    /// Разбор пути на имена объектов (требование: <paramref name="path"/> - полный путь).
    /// </summary>
    /// <param name="path">Путь.</param>
    /// <returns>Имена объектов.</returns>
    public static string[] ToPathNames(string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentException(CommonResources.Error_PathIsEmpty, nameof(path));
        // Empty segments are dropped, so "/a//b/" and "a\\b" both give ["a", "b"].
        return path.Split(m_Separators, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Разбор строки на части по символу "\".
    /// </summary>
    /// <param name="path">Строка.</param>
    /// <returns>Массив непустых строк.</returns>
    public static string[] SplitByBackslash(string path)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));
        // Trailing backslashes are trimmed off each part and empty parts are skipped, so
        // "\\a\\\\b\\" gives ["a", "b"].
        var list = new List<string>(8);
        var lastBreak = 0;
        var lastFilled = 0;
        for (var i = 0; i < path.Length; ++i)
            if (path[i] != '\\')
                lastFilled = i + 1;
            else
            {
                // lastFilled is the end of the last non-backslash char seen after lastBreak; equal
                // values mean an empty part.
                if (lastFilled > lastBreak)
                    list.Add(path.Substring(lastBreak, lastFilled - lastBreak));
                lastBreak = i + 1;
            }

        // Adds the tail after the final backslash, if it is non-empty.
        if (lastFilled > lastBreak)
            list.Add(path.Substring(lastBreak, lastFilled - lastBreak));

        return list.ToArray();
    }

    /// <summary>
    /// Получает все пути к родительским объектам, начиная с корневого каталога.
    /// </summary>
    /// <param name="path">Путь образца.</param>
    /// <returns>Пути родительских объектов образца.</returns>
    public static IEnumerable<string> GetAllParents(string path)
    {
        if (path == null)
            throw new ArgumentNullException(nameof(path));
        if (string.IsNullOrEmpty(path))
            throw new ArgumentException(CommonResources.Error_PathIsEmpty, nameof(path));
        // Yields ancestors only, never the path itself: "/a/b/c" gives "/", "/a", "/a/b"; the root
        // gives nothing.
        var names = ToPathNames(path);
        var tmpPath = GoodRootPath;
        foreach (var name in names)
        {
            yield return tmpPath;
            // Combine is called with a bare name, which NormalizePath turns into "/name" before
            // appending.
            tmpPath = Combine(tmpPath, name);
        }
    }

    /// <summary>
    /// Объединяет имена объектов в путь.
    /// </summary>
    /// <param name="names">Имена объектов.</param>
    /// <returns>Путь.</returns>
    public static string CombinePathNames(params string[] names)
    {
        // Names are joined as given, without normalizing; an empty array gives "/".
        return GoodRootPath + string.Join(GoodRootPath, names);
    }

    /// <summary>
    /// Объединяет имена объектов в путь.
    /// </summary>
    /// <param name="names">Имена объектов.</param>
    /// <returns>Путь.</returns>
    public static string CombinePathNames(IEnumerable<string> names)
    {
        return GoodRootPath + string.Join(GoodRootPath, names);
    }

    /// <summary>
    /// Объединяет два пути в один.
    /// Требования: оба пути должны быть абсолютны.
    /// </summary>
    /// <param name="a">Первый путь.</param>
    /// <param name="b">Второй путь.</param>
    /// <returns>Объединенный путь.</returns>
    public static string Combine(string a, string b)
    {
        // The root is skipped so the result never starts with "//": Combine("/", "b") is "/b",
        // Combine("/a", "b") is "/a/b".
        return IsRoot(a) ? NormalizePath(b) : NormalizePath(a) + NormalizePath(b);
    }

    /// <summary>
    /// Возвращает значение, показывающее, является ли <paramref name="path"/> путем к корневому каталогу.
    /// </summary>
    /// <param name="path">Путь.</param>
    /// <returns>TRUE - если <paramref name="path"/> путь к корневому каталогу.</returns>
    public static bool IsRoot(string path)
    {
        // The empty string also counts as root, matching what NormalizePath turns it into.
        return path == GoodRootPath || path == string.Empty;
    }


    /// <summary>
    /// Подсчет количества имен (уровней вложенности объектов), входящих в полный путь.
    /// </summary>
    /// <param name="path">Полный путь.</param>
    /// <returns>Количество уровней.</returns>
    public static int GetPathLength(string path)
    {
        path = NormalizePath(path);
        // Each name adds one leading slash after normalizing, so "/a/b" has length 2 and the root
        // 0.
        return path == GoodRootPath ? 0 : path.Count(static c => c == '/');
    }
    #endregion

    #region Matchers
    /// <summary>
    /// A mask without '*', '?' or '|' is matched by plain case-insensitive equality.
    /// </summary>
    public static bool IsMaskSimple(string mask)
    {
        return mask.IndexOfAny(m_MaskSpecialChars) == -1;
    }

    /// <summary>
    /// Создает функцию, определяющую совпадение (с учетом маски) имени объекта.
    /// </summary>
    /// <param name="mask">Строка, в которой для подстановки используются символы со знаком вопроса.</param>
    /// <returns>Функция, параметры которой - имя объекта, а результат - значение совпадения.</returns>
    public static Func<string, bool> MakeMatchByMask(string mask)
    {
        switch (mask)
        {
            case "*":
            case FilterRules.FilterAll:
                return static _ => true;
            default:
            {
                // Simple masks compare with the same ordinal ignore-case rule used for all paths.
                return IsMaskSimple(mask) ? str => Comparer.Equals(str, mask) : MakeMatchByMasks(mask);
            }
        }
    }


    public static Func<string, bool> MakeMatchByMasks(string masks)
    {
        // An empty or blank mask list matches nothing.
        if (string.IsNullOrWhiteSpace(masks))
            return static _ => false;
        // Masks are split on characters invalid in file names, so '|' and others act as list
        // separators; "*.txt|a?c" becomes "^(?:.*\.txt|a.c)$".
        var exprs = masks
            .Split(m_MaskSeparators)
            .Select(Regex.Escape)
            .Select(static m => m.Replace(@"\*", @".*"))
            .Select(static m => m.Replace(@"\?", "."))
            .ToArray();
        // The anchors make each mask match the whole name, not a substring.
        return new Regex(@"^(?:" + string.Join("|", exprs) + ")$", RegexOptions.IgnoreCase).IsMatch;
    }

    /// <summary>
    /// Создает функцию, определяющую совпадение имени объекта по регулярному выражению.
    /// </summary>
    /// <param name="pattern">Регулярное выражение.</param>
    /// <returns>Функция, параметры которой - имя объекта, а результат - значение совпадения.</returns>
    public static Func<string, bool> MakeMatchByPattern(string pattern)
    {
        // The pattern is not anchored, so it matches anywhere in the name unless the caller
        // anchors it.
        var re = new Regex(pattern, RegexOptions.IgnoreCase);
        return re.IsMatch;
    }
    #endregion
}
