/*
 * Persists two groups of settings as XML. Board corner points and type go in a file in the current
 * working directory; save format and folder go in a file under the common application data folder.
 * A static constructor loads both on first use of SettingManager, creating the data directory and
 * writing defaults when a file is missing or cannot be deserialized. Getters and setters address
 * properties by name through reflection, with type 0 selecting AppSettings and 1 selecting
 * UserSettings, and each successful set rewrites that group's whole file through flashSetting.
 * getResultDitectSetting and setResultDitectSetting map the board group to and from the native
 * corner structure.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Windows.Forms;
using LiveBoard.Properties;

namespace LiveBoard.cs_src
{
    //  Properties with the same name to save should be PUBLIC and READ-WRITE.
    public class AppSettings
    {
        #region About board setting
        /// <summary>
        /// Defaults to 0, and is carried in the type field of the corner structure.
        /// </summary>
        public int BOARD_TYPE { get; set; }
        /// <summary>
        /// Default corners are TL (1006, 346), TR (2269, 307), BL (170, 2033) and BR (3179, 1959).
        /// XmlSerializer keeps these initializer values for any element absent from the file.
        /// </summary>
        public int POINT_TL_X { get; set; } = 1006;
        public int POINT_TL_Y { get; set; } = 346;
        public int POINT_TR_X { get; set; } = 2269;
        public int POINT_TR_Y { get; set; } = 307;
        public int POINT_BL_X { get; set; } = 170;
        public int POINT_BL_Y { get; set; } = 2033;
        public int POINT_BR_X { get; set; } = 3179;
        public int POINT_BR_Y { get; set; } = 1959;
        #endregion
    }

    //  Properties with the same name to save should be PUBLIC and READ-WRITE.
    public class UserSettings
    {
        #region About save setting
        public string IMAGE_FORMAT { get; set; } = "JPG";
        /// <summary>
        /// Defaults to a subfolder of the user's Pictures folder. Whatever path was last saved is
        /// returned, and its existence is not checked here.
        /// </summary>
        public string SAVEFOLDER_PATH { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "LIVE Whiteboard");
        #endregion
    }

    public static class SettingManager
    {
        /// <summary>
        /// In-memory copies: reads use them without touching disk, and writes change them before
        /// saving.
        /// </summary>
        static AppSettings setting;
        static UserSettings user_setting;
        static string SettingFilePath;
        static string User_SettingFilePath;

        static SettingManager()
        {
            //  program name
            string exeName = Path.ChangeExtension(Path.GetFileName(Application.ExecutablePath), null);

            setting = new AppSettings();
            // Built from the working directory at the moment the class first initializes, so the
            // board file follows wherever the process was started from.
            SettingFilePath = Environment.CurrentDirectory + "\\" + Resources.CAL_FILE_NAME;

            user_setting = new UserSettings();
            User_SettingFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Contoso " + exeName + "\\" + Resources.SETTING_FILE_NAME;

            string dir = System.IO.Path.GetDirectoryName(User_SettingFilePath);
            if (System.IO.Directory.Exists(dir) == false)
            {
                // Created before any load or save so that flashSetting(1) can create its file. The
                // board file's directory is not created here.
                System.IO.Directory.CreateDirectory(dir);
            }

            if (!File.Exists(SettingFilePath))
            {
                // A missing file is written with the current defaults, so it exists after the
                // first run.
                flashSetting(0);
            }
            else
            {
                using (XmlReader reader = XmlReader.Create(SettingFilePath))
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(AppSettings));
                        // If this throws, setting still holds the fresh defaults assigned above,
                        // and those are what get written.
                        setting = serializer.Deserialize(reader) as AppSettings;
                    }
                    catch
                    {
                        // The reader still holds the file open, so it is closed first to let
                        // flashSetting overwrite the same path.
                        reader.Close();
                        flashSetting(0);
                    }
                }
            }

            if (!File.Exists(User_SettingFilePath))
            {
                flashSetting(1);
            }
            else
            {
                using (XmlReader reader = XmlReader.Create(User_SettingFilePath))
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));
                        user_setting = serializer.Deserialize(reader) as UserSettings;
                    }
                    catch
                    {
                        reader.Close();
                        flashSetting(1);
                    }
                }
            }
        }
        #region get / set
        /// <summary>
        /// Looks up key as a property name on the group chosen by type. An unknown key or type
        /// returns defVaule, but a property that exists and is not an int makes the unboxing cast
        /// throw.
        /// </summary>
        public static int getIntValue(string key, int defVaule, int type) //type:NORMAL / PRIVATE
        {
            int outv = defVaule;
            switch (type)
            {
                case 0:
                    PropertyInfo prop = typeof(AppSettings).GetProperty(key);
                    if (prop != null)
                    {
                        outv = (int)prop.GetValue(setting);
                    }
                    break;
                case 1:
                    PropertyInfo property = typeof(UserSettings).GetProperty(key);
                    if (property != null)
                    {
                        outv = (int)property.GetValue(user_setting);
                    }
                    break;
                default:
                    break;
            }
            return outv;
        }

        /// <summary>
        /// Same lookup as getIntValue. A non-string property makes the cast throw, while an unknown
        /// key or type yields defVaule.
        /// </summary>
        public static string getStringValue(string key, string defVaule, int type) //type:NORMAL / PRIVATE
        {
            string sout = defVaule;
            switch (type)
            {
                case 0:
                    PropertyInfo prop = typeof(AppSettings).GetProperty(key);
                    if (prop != null)
                    {
                        sout = (string)prop.GetValue(setting);
                    }
                    break;
                case 1:
                    PropertyInfo property = typeof(UserSettings).GetProperty(key);
                    if (property != null)
                    {
                        sout = (string)property.GetValue(user_setting);
                    }
                    break;
                default:
                    break;
            }
            return sout;
        }

        /// <summary>
        /// Returns false for an unknown key or type, for a value the property cannot take (SetValue
        /// throws and is caught), or when writing the file fails. If the assignment succeeds but
        /// the write fails, the in-memory value stays changed while the file keeps the old one.
        /// </summary>
        public static bool setIntValue(string key, int value, int type) //type:NORMAL / PRIVATE
        {
            bool ret = false;
            switch (type)
            {
                case 0:
                    PropertyInfo prop = typeof(AppSettings).GetProperty(key);
                    if (prop != null)
                    {
                        try
                        {
                            prop.SetValue(setting, value);
                            ret = flashSetting(0);
                        }
                        catch (Exception)
                        {
                            ret = false;
                        }
                    }
                    break;
                case 1:
                    PropertyInfo property = typeof(UserSettings).GetProperty(key);
                    if (property != null)
                    {
                        try
                        {
                            property.SetValue(user_setting, value);
                            ret = flashSetting(1);
                        }
                        catch (Exception)
                        {
                            ret = false;
                        }
                    }
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Same flow as setIntValue, for string properties; each call rewrites the whole group
        /// file.
        /// </summary>
        public static bool setStringValue(string key, string value, int type) //type:NORMAL / PRIVATE
        {
            bool ret = false;
            switch (type)
            {
                case 0:
                    PropertyInfo prop = typeof(AppSettings).GetProperty(key);
                    if (prop != null)
                    {
                        try
                        {
                            prop.SetValue(setting, value);
                            ret = flashSetting(0);
                        }
                        catch (Exception)
                        {
                            ret = false;
                        }
                    }
                    break;
                case 1:
                    PropertyInfo property = typeof(UserSettings).GetProperty(key);
                    if (property != null)
                    {
                        try
                        {
                            property.SetValue(user_setting, value);
                            ret = flashSetting(1);
                        }
                        catch (Exception)
                        {
                            ret = false;
                        }
                    }
                    break;
                default:
                    break;
            }
            return ret;
        }

        public static CvImgLib.PLUS_RESULTDITECT getResultDitectSetting()
        {
            // Each key names an existing AppSettings int property, so the stored values are
            // returned rather than the 0 defaults.
            CvImgLib.PLUS_RESULTDITECT rdSetting = new CvImgLib.PLUS_RESULTDITECT
            {
                tl_x = getIntValue("POINT_TL_X", 0, 0),
                tl_y = getIntValue("POINT_TL_Y", 0, 0),
                tr_x = getIntValue("POINT_TR_X", 0, 0),
                tr_y = getIntValue("POINT_TR_Y", 0, 0),
                bl_x = getIntValue("POINT_BL_X", 0, 0),
                bl_y = getIntValue("POINT_BL_Y", 0, 0),
                br_x = getIntValue("POINT_BR_X", 0, 0),
                br_y = getIntValue("POINT_BR_Y", 0, 0),
                type = getIntValue("BOARD_TYPE", 0, 0)
            };
            return rdSetting;
        }

        public static bool setResultDitectSetting(CvImgLib.PLUS_RESULTDITECT value)
        {
            // Assigns the properties directly and saves once, instead of nine setIntValue calls
            // that would each rewrite the file.
            setting.POINT_TL_X = value.tl_x;
            setting.POINT_TL_Y = value.tl_y;
            setting.POINT_TR_X = value.tr_x;
            setting.POINT_TR_Y = value.tr_y;
            setting.POINT_BL_X = value.bl_x;
            setting.POINT_BL_Y = value.bl_y;
            setting.POINT_BR_X = value.br_x;
            setting.POINT_BR_Y = value.br_y;
            setting.BOARD_TYPE = value.type;

            return flashSetting(0);
        }

        public static bool setUserSettings(string imgformat, string folderpath)
        {
            // Both values are stored before a single save; neither the format nor the path is
            // validated here.
            user_setting.IMAGE_FORMAT = imgformat;
            user_setting.SAVEFOLDER_PATH = folderpath;

            return flashSetting(1);
        }

        private static bool flashSetting(int type)
        {
            bool ret = false;
            try
            {
                // UTF-8 without a byte order mark, with indented output.
                Encoding enc = new UTF8Encoding(false);

                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
                {
                    Indent = true,
                    Encoding = enc
                };

                switch (type)
                {
                    case 0:
                        // XmlWriter.Create overwrites the existing file. The writer is disposed
                        // before ret is set, so true means the XML was written and the file closed
                        // without an exception.
                        using (XmlWriter writer = XmlWriter.Create(SettingFilePath, xmlWriterSettings))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(AppSettings));
                            serializer.Serialize(writer, setting);
                        }
                        ret = true;
                        break;
                    case 1:
                        using (XmlWriter writer = XmlWriter.Create(User_SettingFilePath, xmlWriterSettings))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));
                            serializer.Serialize(writer, user_setting);
                        }
                        ret = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception, from opening the path to serializing, comes back as false rather
                // than being thrown. A type other than 0 or 1 also returns false without writing
                // anything.
                ret = false;
            }

            return ret;
        }

        #endregion
    }
}
