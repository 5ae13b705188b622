using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.AnalysisApplication.Navigation;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    #region CelFileViewModel
    /// <summary>
    /// CEL file view model class.
    /// </summary>
    internal class CelFileViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared marker for an unfilled cell. IsEmpty compares by reference, so only this instance
        /// is empty; a view model built with a blank path still reports IsEmpty as false.
        /// </summary>
        public static CelFileViewModel Empty = new CelFileViewModel();

        #region Public properties
        public bool IsEmpty
        {
            get { return this == Empty; }
        }

        public string FilePath { get; private set; }

        public string FileName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FilePath))
                {
                    return string.Empty;
                }
                return Path.GetFileName(FilePath);
            }
        }

        private string _arrFilePath;
        public string ArrFilePath { get { return _arrFilePath; } }

        /// <summary>
        /// Values keyed by attribute name; if an ARR file repeats a name, the later value
        /// overwrites the earlier one.
        /// </summary>
        private IDictionary<string, string> _attributes = new SafeDictionary<string, string>();

        #endregion

        #region Constructors and overrides
        /// <summary>
        /// Constructor for a 'null' view model.
        /// </summary>
        private CelFileViewModel()
        {
            FilePath = string.Empty;
        }

        /// <summary>
        /// Main (public) constructor for a valid view model.
        /// </summary>
        /// <param name="filePath">The path to the CEL file</param>
        /// <param name="columns">AttributeColumns subject to which the view model will register the attribute names given by the CEL file</param>
        public CelFileViewModel(string filePath, AttributeColumns columns)
        {
            FilePath = filePath;

            // A blank path skips the lookup, leaving Attributes empty and ArrFilePath null.
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                // The helper catches its own failures and returns no attributes, so an unreadable
                // CEL file or a missing ARR file gives a view model without attributes instead of
                // an exception.
                foreach (var attribute in CelFileAttributeHelper.Instance.GetArrAttributesFromCelFile(filePath, out _arrFilePath))
                {
                    // Every attribute name is offered to the shared columns object, so the grid
                    // can show one column per name seen across all files.
                    columns.RegisterColumnIfNotAdded(attribute.AttributeName);
                    _attributes[attribute.AttributeName] = attribute.AttributeValue;
                }
            }
        }

        public override string ToString()
        {
            return typeof(CelFileViewModel).Name + ": " + FileName;
        }
        #endregion

        #region Registered attributes
        public IDictionary<string, string> Attributes
        {
            get
            {
                return _attributes;
            }
        }
        #endregion
    }
    #endregion

    #region AlphaNumericComparer
    /// <summary>
    /// A comparer class that support strings with some characters and numbers.
    /// </summary>
    internal class AlphaNumericComparer : IComparer<string>
    {
        private readonly int _null1;
        private readonly int _null2;

        /// <summary>
        /// With true, a null or empty s1 compares greater than a non-empty s2 (returns 1), so an
        /// ascending sort puts empties last; with false they come first.
        /// </summary>
        public AlphaNumericComparer(bool nullOrEmptyValueOnTop)
        {
            if (nullOrEmptyValueOnTop)
            {
                _null1 = 1;
                _null2 = -1;
            }
            else
            {
                _null1 = -1;
                _null2 = 1;
            }
        }

        /// <summary>
        /// Natural order: each string is split into runs of digits and non-digits, compared run by
        /// run. "file2" sorts before "file10" because after "file" the runs compare as 2 &lt; 10,
        /// where a plain string comparison would put "file10" first.
        /// </summary>
        public int Compare(string s1, string s2)
        {
            // NULLs are equal
            if (string.IsNullOrEmpty(s1))
            {
                if (string.IsNullOrEmpty(s2))
                {
                    return 0;
                }
                return _null1;
            }
            if (string.IsNullOrEmpty(s2))
            {
                return _null2;
            }

            var len1 = s1.Length;
            var len2 = s2.Length;
            var marker1 = 0;
            var marker2 = 0;

            // Walk through two the strings with two markers.
            while (marker1 < len1 && marker2 < len2)
            {
                var ch1 = s1[marker1];
                var ch2 = s2[marker2];

                // Some buffers we can build up characters in for each chunk.
                var space1 = new char[len1];
                var loc1 = 0;
                var space2 = new char[len2];
                var loc2 = 0;

                // Walk through all following characters that are digits or
                // characters in BOTH strings starting at the appropriate marker.
                // Collect char arrays.
                do
                {
                    space1[loc1++] = ch1;
                    marker1++;

                    if (marker1 >= len1)
                    {
                        break;
                    }
                    ch1 = s1[marker1];
                } while (char.IsDigit(ch1) == char.IsDigit(space1[0]));

                do
                {
                    space2[loc2++] = ch2;
                    marker2++;

                    if (marker2 >= len2)
                    {
                        break;
                    }
                    ch2 = s2[marker2];
                } while (char.IsDigit(ch2) == char.IsDigit(space2[0]));

                // If we have collected numbers, compare them numerically.
                // Otherwise, if we have strings, compare them alphabetically.
                var str1 = new string(space1, 0, loc1);
                var str2 = new string(space2, 0, loc2);

                int result;
                // A long holds any 18-digit number (its maximum has 19 digits), so long.Parse
                // cannot overflow here. Longer digit runs, and a digit run against a letter run,
                // fall back to text comparison.
                if (str1.Length <= 18 && str2.Length <= 18 && 
                    char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
                {
                    var thisNumericChunk = long.Parse(str1);
                    var thatNumericChunk = long.Parse(str2);
                    // Leading zeros are ignored: "007" and "7" compare equal, and the length check
                    // at the end decides. "a007" against "a7" returns 4 - 2 = 2, so "a007" sorts
                    // later.
                    result = thisNumericChunk.CompareTo(thatNumericChunk);
                }
                else
                {
                    result = str1.CompareTo(str2);
                }

                if (result != 0)
                {
                    return result;
                }
            }
            // All compared runs were equal, so the shorter string comes first: "abc" against
            // "abc1" returns 3 - 4 = -1.
            return len1 - len2;
        }
    }
    #endregion

    #region CelFileAttributeHelper
    /// <summary>
    /// Utility class to read CEL file attributes.
    /// </summary>
    /// <para>
    //  The class performs a caching of the attributes of a CEL file. The cache is emptied as soon as
    /// the CelFileAttributeHelper detects that the requested CEL file is not located in the directory
    /// from which the immediately previous CEL file was requested.
    /// </para>
    /// <para>
    /// To avoid any caching at all, clients can call the ClearCache function to force a clean start of an attribute query.
    /// </para>
    internal class CelFileAttributeHelper
    {
        #region Private members
        /// <summary>
        /// Maps an array GUID to its ARR file path and attributes; all GUIDs listed in one ARR file
        /// point at the same entry. _cachedFilePaths holds the lowercased paths of ARR files
        /// already parsed, so the directory scan does not parse them again.
        /// </summary>
        private IDictionary<string, Tuple<string, IEnumerable<ArrAttribute>>> _cache;
        private string _cachedDirectoryPath;
        private HashSet<string> _cachedFilePaths;

        private CelFileAttributeHelper()
        {
            _cache = new Dictionary<string, Tuple<string, IEnumerable<ArrAttribute>>>();
            _cachedFilePaths = new HashSet<string>();
        }

        public void ClearCache()
        {
            _cache.Clear();
            _cachedFilePaths.Clear();
            _cachedDirectoryPath = null;
        }
        #endregion

        #region Singleton instance
        private static CelFileAttributeHelper _instance;

        /// <summary>
        /// Created on first access and shared by every CelFileViewModel.
        /// </summary>
        public static CelFileAttributeHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CelFileAttributeHelper();
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Returns a set of name-value tuples representing the attributes in the 
        /// corresponding .ARR file.
        /// </summary>
        /// <param name="celFilePath">The path to a CEL file</param>
        /// <param name="arrFilePath">[output] Will contain the file path of the ARR file if found</param>
        /// <returns>A set of name-value tuples representing the attributes in the corresponding .ARR file.</returns>
        public IEnumerable<ArrAttribute> GetArrAttributesFromCelFile(string celFilePath, out string arrFilePath)
        {
            // Any failure while reading the CEL header, an ARR file or the directory is caught and
            // reported as no attributes with a null arrFilePath.
            try
            {
                if (!File.Exists(celFilePath))
                {
                    arrFilePath = null;
                    return Enumerable.Empty<ArrAttribute>();
                }

                // get array id from CEL file
                Data.Calvin.CalvinData calvinData;
                // The array ID in the CEL header is what links it to an ARR file; an ARR file
                // matches when it lists that ID among its GUIDs.
                Data.Calvin.CalvinProcessor.OpenCalvinData(new FileStream(celFilePath, FileMode.Open, FileAccess.Read, FileShare.Read), out calvinData);
                Data.Calvin.DataHeader dataHeader = calvinData.DataHeaderLevels["zensaro-calvin-array"];
                string arrayKey = dataHeader.Parameters["zensaro-array-id"].ValueString;

                // found a cached array key match
                var celDirectoryPath = Path.GetDirectoryName(celFilePath);

                // The cached directory path invalidation algorithm is quite crude but normally works well
                // in the context of this app, since the file paths of consecutive CEL files are likely to
                // be very close (identical except for the file name).
                if (_cachedDirectoryPath == null ||
                    !celDirectoryPath.Equals(_cachedDirectoryPath, StringComparison.OrdinalIgnoreCase))
                {
                    ClearCache();
                    _cachedDirectoryPath = celDirectoryPath;
                }

                Tuple<string, IEnumerable<ArrAttribute>> tuple = null;
                if (_cache.TryGetValue(arrayKey, out tuple))
                {
                    arrFilePath = tuple.Item1;
                    return tuple.Item2.ToArray();
                }

                // first try to find the ARR file by name
                var ARRFile = Path.Combine(celDirectoryPath, Path.GetFileNameWithoutExtension(celFilePath) + ".ARR");
                if (File.Exists(ARRFile))
                {
                    IEnumerable<string> guids;
                    var arrAttributes = GetArrAttributesFromArrFile(ARRFile, out guids);
                    if (guids != null && guids.Contains(arrayKey))
                    {
                        // Marking the path as parsed keeps the scan below from parsing this file a
                        // second time.
                        var pathKey = ARRFile.ToLower();
                        if (!_cachedFilePaths.Contains(pathKey))
                        {
                            _cachedFilePaths.Add(pathKey);
                        }
                        foreach (var guid in guids)
                        {
                            _cache[guid] = new Tuple<string, IEnumerable<ArrAttribute>>(ARRFile, arrAttributes);
                        }
                        arrFilePath = ARRFile;
                        return arrAttributes;
                    }
                }

                // find ARR file in the same CEL file directory
                foreach (var file in Directory.EnumerateFiles(celDirectoryPath, "*.ARR", SearchOption.TopDirectoryOnly))
                {
                    var pathKey = file.ToLower();
                    if (!_cachedFilePaths.Contains(pathKey))
                    {
                        IEnumerable<string> guids;
                        var attributes = GetArrAttributesFromArrFile(file, out guids);
                        if (guids != null)
                        {
                            foreach (var guid in guids)
                            {
                                _cache[guid] = new Tuple<string, IEnumerable<ArrAttribute>>(file, attributes);
                            }
                            _cachedFilePaths.Add(pathKey);
                            if (guids.Contains(arrayKey))
                            {
                                arrFilePath = file;
                                return attributes.ToArray();
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            // cannot find ARR file
            arrFilePath = null;
            return Enumerable.Empty<ArrAttribute>();
        }

        /// <summary>
        /// Parses an .ARR file and returns its attributes as tuples of attribute name and value.
        /// In the event of a parser or I/O failure, returns an empty set.
        /// </summary>
        /// <param name="arrFilePath">A path to an existing .ARR file</param>
        /// <param name="guids">[output] list of GUIDs present in the ARR file</param>
        /// <returns>An array of attribute name-values tuples.</returns>
        public static IEnumerable<ArrAttribute> GetArrAttributesFromArrFile(string arrFilePath, out IEnumerable<string> guids)
        {
            try
            {
                var arraySet = new Calvin.ArraySetIO.ArraySetData();
                Calvin.ArraySetIO.ArraySetParser.Parse(arrFilePath, arraySet);
                var arrayGuids = new List<string>(arraySet.PhysicalArrayCount);
                foreach (var arr in arraySet.PhysArrayIterator)
                {
                    arrayGuids.Add(arr.GUID);
                }
                // Attributes with no value are dropped. Several values are joined, e.g. "A" and
                // "B" become "A, B". A parse failure gives null guids, which callers treat as
                // neither a match nor cacheable.
                var attributes = new List<ArrAttribute>(arraySet.UserAttrCount);
                foreach (var attr in arraySet.UserAttrIterator)
                {
                    if (attr.UserAttrValueCount == 1)
                    {
                        attributes.Add(new ArrAttribute(attr.Name, attr.UserAttrValueIterator.FirstOrDefault()));
                    }
                    else if (attr.UserAttrValueCount > 1)
                    {
                        attributes.Add(new ArrAttribute(attr.Name, string.Join(", ", attr.UserAttrValueIterator)));
                    }
                }
                guids = arrayGuids;
                return attributes;
            }
            catch (Exception)
            {
                guids = null;
                return Enumerable.Empty<ArrAttribute>();
            }
        }
    }

    /// <summary>
    /// Class to represent an ARR attribute name-value pair.
    /// </summary>
    internal class ArrAttribute 
    {
        public readonly string AttributeName;
        public readonly string AttributeValue;
        
        public ArrAttribute(string attributeName, string attributeValue)
        {
            AttributeName = attributeName;
            AttributeValue = attributeValue;
        }
    }
    #endregion
}
