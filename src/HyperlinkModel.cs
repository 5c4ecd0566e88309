/*
 * Holds a link label and URL and exposes a command that opens the URL through the OS shell. The
 * command is enabled only when the URL parses as an absolute http or https address.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

public sealed class HyperlinkModel
{
    private string hyperlinkUrl;
    private string hyperlinkText;

    private ICommand navigate;

    public HyperlinkModel(string text, string url)
    {
        this.Label = text;
        SetUrl(url);
    }

    public string GetUrl()
    {
        return hyperlinkUrl;
    }

    public void SetUrl(string url)
    {
        hyperlinkUrl = url;
    }

    public string Label
    {
        get { return hyperlinkText; }
        set { hyperlinkText = value; }
    }

    public ICommand OpenLinkCommand
    {
        get
        {
            // Created on first read and then reused, so bindings always get the same command
            // instance.
            return navigate ?? (navigate = new RelayCommand(OnNavigate, CanNavigate));
        }
    }

    private bool CanOpenUrl()
    {
        Uri uriResult;
        // A relative path, or an ftp or mailto address, makes the command disabled.
        bool isWellFormedUri = Uri.TryCreate(GetUrl(), UriKind.Absolute, out uriResult);

        return isWellFormedUri && (
            uriResult.Scheme == "http" ||
            uriResult.Scheme == "https");
    }

    public void OpenLink()
    {
        Process.Start(GetUrl());
    }

    private void OnNavigate(object _)
    {
        OpenLink();
    }

    private bool CanNavigate(object _)
    {
        return CanOpenUrl();
    }
}
