/*
 * Data holder for a project entry: id, name, path, description and a type kept both as an enum and
 * as its int value. Version defaults to the plugin folder name, and ToString puts the type, name
 * and path on separate lines.
 */
using System;
using EyeshotTools.Model;

public sealed class ProjectItem
{
    private int id;
    private string name;
    private string path;
    private string description;
    private ProjectItemType itemType;
    private int itemTypeValue;

    public ProjectItem()
    {
        this.Version = PluginHost.PluginFolderName;
    }

    public int GetId()
    {
        return id;
    }

    public void SetId(int value)
    {
        id = value;
    }

    public string GetName()
    {
        return name;
    }

    public void SetName(string value)
    {
        name = value;
    }

    public string GetPath()
    {
        return path;
    }

    public void SetPath(string value)
    {
        path = value;
    }

    public string GetDescription()
    {
        return description;
    }

    public void SetDescription(string value)
    {
        description = value;
    }

    public string Version { get; set; }

    /// <summary>
    /// PluginHost.Initialize uses this number to build the platform assembly's file name.
    /// </summary>
    static internal int ResolveProjectId()
    {
        return ProjectInfo.ParseNumber(PluginHost.PluginFolderName);
    }

    public ProjectItemType GetItemType()
    {
        return itemType;
    }

    /// <summary>
    /// Both type setters update the enum and the int together so they stay in step; an int with no
    /// matching enum member is still stored by the cast.
    /// </summary>
    public void SetItemType(ProjectItemType value)
    {
        this.itemType = value;
        this.itemTypeValue = (int)value;
    }

    public int GetItemTypeValue()
    {
        return itemTypeValue;
    }

    public void SetItemTypeValue(int value)
    {
        this.itemTypeValue = value;
        this.itemType = (ProjectItemType)value;
    }

    public override string ToString()
    {
        return $"Project Type: {GetItemType()} {Environment.NewLine}Project Name: {GetName()} {Environment.NewLine} Project Path: {GetPath()}";
    }
}
