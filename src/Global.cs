/*
 * Holds process-wide access state and the checks built on it. AccessControl keeps one permission
 * bit mask per AccessEntity, plus an Administrator flag that passes every HasPermission call.
 * IsDocumentEditable and IsReconcilable add the Settings lock and, for editing, the allowed date
 * range. PermissionExtension lets XAML run the same check and get back either a Visibility or a
 * bool.
 */
using System;
using System.Data.SqlTypes;
using System.Windows;

namespace Dorleno
{
    static public class AboutClass
    {
        static public Channels Channel { get; set; } = Channels.WH;
    }

    #region Access Control

    static public class AccessControl
    {
        static public bool Administrator;        
        /// <summary>
        /// Indexed by the AccessEntity value, so the enum's values must run from zero without gaps
        /// to stay inside an array sized from its name count.
        /// </summary>
        static public int[] Permissions;
        static AccessControl()
        {
            Permissions = new int[Enum.GetNames(typeof(AccessEntity)).Length];
            Reset();
        }
        static public void Reset()
        {
            Administrator = false;
            for (int i = 0; i < Permissions.Length; i++) Permissions[i] = 0;
        }
        static public bool HasPermission(AccessEntity Entity, AccessToken Token)
        {
            if (Administrator) return true;
            // Token is a bit flag. With P = 5 (binary 101), token 4 passes because 5 & 4 = 4,
            // while token 2 fails because 5 & 2 = 0.
            int P = Permissions[(int)Entity];
            if ((P & (int)Token) > 0) return true;
            return false;
        }
        /// <summary>
        /// Runs the same bit test against the Document entity's mask, using the document type as
        /// the bit.
        /// </summary>
        static public bool HasPermission(DocumentType Token)
        {
            if (Administrator) return true;
            int P = Permissions[(int)AccessEntity.Document];
            if ((P & (int)Token) > 0) return true;
            return false;
        }

        static public bool IsDocumentEditable()
        {
            bool Editable = !Settings.Locked;
            if (Editable)
            {
                Editable = AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Date);
                if (Editable)
                    if (Settings.Today < Settings.StartDate || Settings.Today > Settings.EndDate) Editable = false;
            }
            return Editable;
        }

        /// <summary>
        /// Same as IsDocumentEditable but without the date range check.
        /// </summary>
        static public bool IsReconcilable()
        {
            bool Editable = !Settings.Locked;
            if (Editable)
            {
                Editable = AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Date);
            }
            return Editable;
        }
    }

    internal class PermissionExtension : System.Windows.Markup.MarkupExtension
    {
        #region private fields
        private AccessEntity entity;
        private AccessToken token;
        private PermisionReturnType returnType;
        private bool isDocumentType;
        #endregion

        #region public fields
        public AccessEntity Entity
        {
            get { return entity; }
            set { entity = value; }
        }
        public AccessToken Token
        {
            get { return token; }
            set { token = value; }
        }
        public PermisionReturnType ReturnType
        {
            get { return returnType; }
            set { returnType = value; }
        }
        public bool IsDocumentType
        {
            get { return isDocumentType; }
        }
        public DocumentType DocumentType
        {
            get { return (DocumentType)Token; }
            // Setting a document type also sets Entity to Document, so the general check in
            // ProvideValue reads the document mask.
            set
            {
                Entity = AccessEntity.Document;
                Token = (AccessToken)value;
                isDocumentType = true;
            }
        }

        #endregion

        public PermissionExtension() { ReturnType = PermisionReturnType.Visibility; }

        public PermissionExtension(AccessEntity an, AccessToken tn, PermisionReturnType pr = PermisionReturnType.Visibility)
        {
            Entity = an;
            Token = tn;
            ReturnType = pr;
        }

        public PermissionExtension(DocumentType tn, PermisionReturnType pr = PermisionReturnType.Visibility)
        {
            DocumentType = tn;
            ReturnType = pr;
        }

        #region Overrides of MarkupExtension

        /// <summary>
        /// Evaluated when the XAML is parsed, so the returned value reflects permissions at that
        /// moment and does not change later. A denied check gives Collapsed, or false for any other
        /// ReturnType.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            bool HP = AccessControl.HasPermission(Entity, Token);
            if (HP)
            {
                if (ReturnType == PermisionReturnType.Visibility) return Visibility.Visible; else return true;
            }
            else
            {
                if (ReturnType == PermisionReturnType.Visibility) return Visibility.Collapsed; else return false;
            }

        }

        #endregion
    }

    #endregion
}
