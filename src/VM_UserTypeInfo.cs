/*
 * Holds one partner role choice for the login screen. It pairs a type code, which Login sends as
 * the type parameter and uses for the album query, with a display name. Both are plain properties
 * set by the constructor and raise no change notification, so bound controls don't see later
 * edits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using UploadImg.Mode;

namespace UploadImg
{
    /// <summary>
    /// UserType属性定义
    /// </summary>
    public class VM_UserTypeInfo
    {
        public VM_UserTypeInfo(string _userType,string _userTypeName)
        {
            UserType = _userType;
            UserTypeName = _userTypeName;
        }
        private string userType = string.Empty;
        /// <summary>
        /// User流程类型编码
        /// </summary>
        public string UserType
        {
            get { return userType; }
            set
            {
                userType = value;
            }
        }

        private string userTypeName = string.Empty;
        /// <summary>
        /// User名称
        /// </summary>
        public string UserTypeName
        {
            get { return userTypeName; }
            set
            {
                userTypeName = value;
            }
        }

    }
}
