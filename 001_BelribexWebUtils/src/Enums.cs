/*
 * Groups the library's enumerations as nested types of one container class, so they are referred
 * to as Enums.enFormMode and the like. No member has an explicit value, so each counts up from 0
 * in declaration order, and reordering members changes any integer that was stored or cast from
 * them.
 */
using System;

namespace Belribex.Web.Utils
{
    public class Enums
    {
        public enum enAuthorityType
        {
            All,
            View,
            Insert,
            Update,
            Save,
            Delete
        }

        public enum enRegistryUser
        {
            Root,
            CurrentConfig,
            CurrentUser,
            LocalMachine,
            Users
        };

        public enum enExportType
        {
            Excel,
            Word,
            Pdf,
            Print,
            Preview
        };

        public enum enNavigateType
        {
            First,
            Prev,
            Next,
            End,
            Load,
            Insert,
            Edit,
            Save,
            Delete,
            Cancel,
            Clear
        };

        /// <summary>
        /// Load is 0 and so the enum's default value; clsDefination and uiDefination also start
        /// their FormMode field at Load. Insert, Edit and Delete follow as 1, 2 and 3.
        /// </summary>
        public enum enFormMode
        {
            Load,
            Insert,
            Edit,
            Delete,
        }
       
        public enum enRecordType
        {
            Single,
            Multi
        }

        public enum enDataBaseType
        {
            MsSql,
            Oracle,
            Firebird,
            MySql 
        }

        public enum BoxType
        {
            Warning,
            Error,
            Information
        };
    }
}
