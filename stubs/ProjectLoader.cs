// Stand-in for the modelling application's project file loader (LANNOLOR.Amelia.ProjectLoaderPFS and
// its node data), which can't be had. It reads a PFS project file: '[Name]' opens a section, 'EndSect'
// closes it, 'Key = value' sets a key, strings stand in single quotes and '//' starts a comment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Amelia.ProjectNodeData.Interface;

namespace LANNOLOR.Amelia.ProjectNodeData.Interface
{
    public class ProjectRootNodeData
    {
        public ModuleData ModuleData { get; } = new ModuleData();
    }

    // The data module's section: the database that the project uses.
    public class ModuleData
    {
        public DBTypes DBType { get; set; }
        public string ServerName { get; set; }
        public string DBName { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DBFilePath { get; set; }
    }
}

namespace LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service
{
    public enum ProjectFileReaderEnum
    {
        AmeliaSpatialDataModule
    }

    public interface IProjectFileOperations
    {
        ProjectRootNodeData ProjectRootNodeData { get; }
        void AddModuleLoader(ProjectFileReaderEnum moduleLoader);
        void Read(string fileName);
    }
}

namespace LANNOLOR.Amelia.ProjectLoaderPFS.Services
{
    public class ProjectFileOper : IProjectFileOperations
    {
        private readonly List<string> _moduleSections = new List<string>();

        public ProjectRootNodeData ProjectRootNodeData { get; private set; }

        public void AddModuleLoader(ProjectFileReaderEnum moduleLoader)
        {
            _moduleSections.Add(moduleLoader.ToString());
        }

        // Fills ModuleData from the keys of each added module's section, at whatever depth it
        // stands. A relative DBFilePath is taken from the project file's folder.
        public void Read(string fileName)
        {
            ProjectRootNodeData = new ProjectRootNodeData();
            var folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            var sections = new Stack<string>();
            foreach (var fileLine in File.ReadAllLines(fileName))
            {
                // Cuts the line at a '//' that stands outside a quoted string.
                var line = Regex.Match(fileLine, @"^(?:'[^']*'|[^'/]|/(?!/))*").Value.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    sections.Push(line.Substring(1, line.Length - 2));
                }
                else if (line == "EndSect")
                {
                    sections.Pop();
                }
                else if (line.Contains("=") && sections.Count > 0 && _moduleSections.Contains(sections.Peek()))
                {
                    // Each key sets the ModuleData property of its name.
                    var keyValue = line.Split('=', 2);
                    var property = typeof(ModuleData).GetProperty(keyValue[0].Trim());
                    var value = keyValue[1].Trim().Trim('\'');
                    if (property == null) continue;
                    property.SetValue(ProjectRootNodeData.ModuleData, property.Name == "DBFilePath" ? Path.Combine(folder, value)
                        : property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, value, true) : Convert.ChangeType(value, property.PropertyType));
                }
            }
        }
    }
}
