// Small working replacement for the editor's core library (WaveEditor.Core.*), which cannot be had
// here: its services, the messages that the material editor sends, SimpleObjectVM and FileUtils.
// The messenger is MVVM Light's, from the MvvmLightLibs package.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using GalaSoft.MvvmLight.Messaging;
using WaveEditor.Core.Services;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Graphics;

namespace WaveEditor.Core
{
    public static class WaveEditorServices
    {
        public static ProjectService ProjectService { get; } = new ProjectService();
        public static SerializationService SerializationService { get; } = new SerializationService();
        public static IMessenger MessengerService { get; } = Messenger.Default;
        public static NameService NameService { get; } = new NameService();
    }
}

namespace WaveEditor.Core.Services
{
    public class Project
    {
        public DirectoryInfo GetFolderByPath(string path) => new DirectoryInfo(path);
    }

    public class ProjectService
    {
        public Project CurrentProject { get; private set; }

        /// <summary>Opens the project folder at path; the flag is not used by this replacement.</summary>
        public Task LoadProject(string path, bool flag)
        {
            return Task.Run(() =>
            {
                if (!Directory.Exists(path))
                    throw new DirectoryNotFoundException("No project at " + path);
                this.CurrentProject = new Project();
            });
        }
    }

    public class NameService
    {
        /// <summary>The name if the folder holds no file of that name, else the first free one
        /// with a number before the extension: MyMaterial1.wmat, MyMaterial2.wmat...</summary>
        public string NewAssetName(string name, DirectoryInfo folder)
        {
            string candidate = name;
            for (int i = 1; File.Exists(Path.Combine(folder.FullName, candidate)); i++)
                candidate = Path.GetFileNameWithoutExtension(name) + i + Path.GetExtension(name);
            return candidate;
        }
    }

    public class SerializationService
    {
        public void Serialize(string path, object value)
        {
            using (FileStream stream = File.Create(path))
                CreateSerializer(value.GetType()).WriteObject(stream, value);
        }

        public T Deserialize<T>(string path)
        {
            using (FileStream stream = File.OpenRead(path))
                return (T)CreateSerializer(typeof(T)).ReadObject(stream);
        }

        private static DataContractSerializer CreateSerializer(Type type)
        {
            return new DataContractSerializer(type, new DataContractSerializerSettings { DataContractResolver = new TypeNameResolver() });
        }

        /// <summary>Writes the class and assembly of a value that the declared type does not
        /// know, such as a material, so that it is read back as the same class.</summary>
        private class TypeNameResolver : DataContractResolver
        {
            public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
            {
                if (knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace))
                    return true;
                var dictionary = new XmlDictionary();
                typeName = dictionary.Add(type.FullName);
                typeNamespace = dictionary.Add(type.Assembly.GetName().Name);
                return true;
            }

            public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
            {
                return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null) ?? Type.GetType(typeName + ", " + typeNamespace);
            }
        }
    }
}

namespace WaveEditor.Core.Messages
{
    public class ExitMessage { }

    public class ModelTypeMessage
    {
        public enum ModelTypes { Sphere, Cube, Cylinder, Torus }

        public ModelTypeMessage(ModelTypes modelType)
        {
            this.ModelType = modelType;
        }

        public ModelTypes ModelType { get; }
    }

    public class BackgroundColorMessage
    {
        public BackgroundColorMessage(Color backgroundColor)
        {
            this.BackgroundColor = backgroundColor;
        }

        public Color BackgroundColor { get; }
    }

    public class MaterialChangedMessage
    {
        public MaterialChangedMessage(Material newMaterial, string id)
        {
            this.NewMaterial = newMaterial;
            this.Id = id;
        }

        public Material NewMaterial { get; }
        public string Id { get; }
    }

    public class CreateMaterialFileMessage
    {
        public CreateMaterialFileMessage(string filePath)
        {
            this.FilePath = filePath;
        }

        public string FilePath { get; }
    }

    public class UserPromptMessage
    {
        /// <summary>Same names as Gtk.MessageType.</summary>
        public enum MessageType { Info, Warning, Question, Error }

        public UserPromptMessage(string title, string message, MessageType type)
        {
            this.Title = title;
            this.Message = message;
            this.Type = type;
        }

        public string Title { get; }
        public string Message { get; }
        public MessageType Type { get; }
    }
}

namespace WaveEditor.Core.ViewModels
{
    /// <summary>Wraps an object whose properties a property panel edits.</summary>
    public class SimpleObjectVM
    {
        public SimpleObjectVM(object instance)
        {
            this.Instance = instance;
        }

        public object Instance { get; }
    }
}

namespace WaveEditor.Core.Helpers
{
    public static class FileUtils
    {
        public static string PathCombine(string path1, string path2) => Path.Combine(path1, path2);
    }
}
