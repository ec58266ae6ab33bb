// Stand-in for the HIKVISION ISAPI face-recognition device (FDLib face libraries, FaceDataRecord, FDModeling):
// not production code. It keeps each device's (mid) face libraries and faces in HKISAPI/device.json under the
// current directory and answers from them; the real SDK talks to the device over HTTP.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HKISAPI
{
    public static class ISAPI
    {
        static readonly object _lock = new object();
        const string _file = "HKISAPI/device.json";

        static JObject Load()
        {
            return File.Exists(_file) ? JObject.Parse(File.ReadAllText(_file)) : new JObject();
        }

        static void Save(JObject data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, data.ToString(Formatting.Indented));
        }

        /// <summary>取设备上属于该用户组的人脸库，不存在返回null</summary>
        static JObject Lib(JObject data, string yhid, string mid, string fdid)
        {
            JObject lib = data[mid ?? string.Empty]?[fdid ?? string.Empty] as JObject;
            return lib != null && (string)lib["yhid"] == yhid ? lib : null;
        }

        /// <summary>创建人脸库，返回 {FDID,name,customInfo,...}</summary>
        public static JObject FDLibAdd(string yhid, string mid, string name, int faceLibType, string customInfo, string customFaceLibID, int thresholdValue, int libArmingType)
        {
            if (string.IsNullOrEmpty(mid))
            {
                throw new Exception("人脸设备不能为空");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new Exception("人脸库名称不能为空");
            }
            lock (_lock)
            {
                JObject data = Load();
                JObject device = data[mid] as JObject;
                if (device == null)
                {
                    device = new JObject();
                    data[mid] = device;
                }
                string fdid = Guid.NewGuid().ToString("N").ToUpper();
                JObject lib = new JObject
                {
                    { "FDID", fdid },
                    { "yhid", yhid },
                    { "name", name },
                    { "faceLibType", faceLibType },
                    { "customInfo", customInfo },
                    { "customFaceLibID", customFaceLibID },
                    { "thresholdValue", thresholdValue },
                    { "libArmingType", libArmingType },
                    { "faces", new JObject() }
                };
                device[fdid] = lib;
                Save(data);
                JObject back = (JObject)lib.DeepClone();
                back.Remove("faces");
                return back;
            }
        }

        /// <summary>删除人脸库（连同库内人脸），库不存在返回false</summary>
        public static bool FDLibDelete(string yhid, string mid, string fdid)
        {
            lock (_lock)
            {
                JObject data = Load();
                if (Lib(data, yhid, mid, fdid) == null)
                {
                    return false;
                }
                ((JObject)data[mid]).Remove(fdid);
                Save(data);
                return true;
            }
        }

        /// <summary>向人脸库添加学生人脸（同一学生再次添加时替换图片），返回人脸ID(PID)</summary>
        public static string xsFaceAdd(string yhid, string mid, string fdid, string fileurl, string xsid)
        {
            if (string.IsNullOrEmpty(fileurl) || !File.Exists(fileurl))
            {
                throw new Exception("人脸图片不存在：" + fileurl);
            }
            lock (_lock)
            {
                JObject data = Load();
                JObject lib = Lib(data, yhid, mid, fdid);
                if (lib == null)
                {
                    throw new Exception("人脸库不存在：" + fdid);
                }
                JObject faces = (JObject)lib["faces"];
                JObject face = null;
                foreach (var p in faces)
                {
                    if ((string)p.Value["xsid"] == xsid)
                    {
                        face = (JObject)p.Value;
                    }
                }
                if (face == null)
                {
                    face = new JObject { { "PID", Guid.NewGuid().ToString("N").ToUpper() }, { "xsid", xsid } };
                    faces[(string)face["PID"]] = face;
                }
                face["fileurl"] = fileurl;
                face["size"] = new FileInfo(fileurl).Length;
                face["model"] = false;
                face["last_modified"] = DateTime.Now;
                Save(data);
                return (string)face["PID"];
            }
        }

        /// <summary>对库内人脸建模，人脸不存在返回false</summary>
        public static bool faceModel(string yhid, string mid, string fdid, string pid)
        {
            lock (_lock)
            {
                JObject data = Load();
                JObject face = Lib(data, yhid, mid, fdid)?["faces"]?[pid ?? string.Empty] as JObject;
                if (face == null)
                {
                    return false;
                }
                // Here modelling only sets this flag and time and never reads the picture, so any
                // existing file can be modelled. A real face device builds the model from the
                // image.
                face["model"] = true;
                face["model_time"] = DateTime.Now;
                Save(data);
                return true;
            }
        }
    }
}
