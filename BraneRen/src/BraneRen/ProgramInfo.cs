/*
 * Holds the program's name, version, author and co-authors in one static singleton that must be
 * fully populated before any of it is read. Each static setter stores a value and sets its flag,
 * and each static getter first checks all four flags and throws if any is unset. Startup must
 * therefore call SetFullName, SetVersion, SetAuthor and at least one AddCoAuthor before the first
 * read.
 */
using System;
using System.Collections.Generic;
using FENRIREL.Common;

namespace BraneRen
{
    class ProgramInfo
    {
        private static readonly ProgramInfo _instance = new ProgramInfo();
        private ProgramInfo()
        { //private ctor to make it a singleton - static only
        }

        /// <summary>
        /// These initial values are never readable, because the getters throw until the matching
        /// setter has run.
        /// </summary>
        private ConsoleVersion m_version = new ConsoleVersion();
        private string m_author = "";
        private string m_fullName = "";
        private List<string> m_coAuthors = new List<string>();

        private bool m_bAuthorSet;
        private bool m_bFullnameSet;
        private bool m_bVersionSet;
        private bool m_bCoAuthorSet;

        public static ProgramInfo Instance
        {
            get { return _instance; }
        }

        public static string NameVersion
        {
            get {
                _instance.checkIfInitialized();
                // The version part is built from ConsoleVersion's ToString during concatenation.
                return _instance.m_fullName + " -- version " + _instance.m_version;
            }
        }

        public static string NameVersionAuthor
        {
            get {

                _instance.checkIfInitialized();
                // Calls NameVersion and Author, each of which repeats the initialization check, so
                // the check runs three times per read.
                return ProgramInfo.NameVersion +" -- "+ ProgramInfo.Author;
            }
        }


        public static ConsoleVersion Version
        {
            get {
                _instance.checkIfInitialized();
                return _instance.m_version; }
        }

        public static string Author
        {
            get {
                _instance.checkIfInitialized();
                return _instance.m_author; }
        }

        public static List<string> CoAuthors
        {
            get {
                _instance.checkIfInitialized();
                // Returns the live list, so callers can add or remove entries without going
                // through AddCoAuthor.
                return _instance.m_coAuthors; }
        }

        private void checkIfInitialized()
        {
            // The message lists every missing item; with only the version unset it reads
            // "ProgramInfo not fully initialized, missing:" followed by a CRLF and "Version".
            if (!(m_bAuthorSet && m_bFullnameSet && m_bVersionSet && m_bCoAuthorSet))
            {
                string message = "ProgramInfo not fully initialized, missing:";
                if (!m_bAuthorSet)
                {
                    message += "\r\nAuthor";
                }
                if (!m_bFullnameSet)
                {
                    message += "\r\nFullName";
                }
                if (!m_bVersionSet)
                {
                    message += "\r\nVersion";
                }
                if(!m_bCoAuthorSet)
                {
                    message += "\r\nCoAuthor";
                }
                throw (new Exception(message));
            }
        }

        

        public static void SetFullName(string name)
        {
            _instance.m_fullName = name;
            _instance.m_bFullnameSet = true;
        }

        public static void SetVersion(ConsoleVersion version)
        {
            _instance.m_version = version;
            _instance.m_bVersionSet = true;
        }

        public static void SetAuthor(string Author)
        {
            _instance.m_author = Author;
            _instance.m_bAuthorSet = true;
        }

        public static void AddCoAuthor(string CoAuthor)
        {
            // Each call appends and duplicates are kept, while the other setters overwrite the
            // previous value.
            _instance.m_coAuthors.Add(CoAuthor);
            _instance.m_bCoAuthorSet = true;
        }
    }
}
