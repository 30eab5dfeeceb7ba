using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using HelpViewer;
using HelpViewer.Classes;
using Xunit;

namespace Backend.Tests
{
    // 030's help viewer over the help it ships (Help/Pages.xml beside the program): the page its start chooses for
    // the arguments it is given, and the parameters a later launch hands to the running one (the pipe's receiver
    // passes them to PrepareReceivedParam; the window shows the current page on its event).
    public class HelpViewerTests
    {
        [Fact]
        public void TheStartChoosesThePageOfItsArgumentsAndALaterLaunchsParametersReachTheWindow()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // The view model as its constructor makes it, but for the pipe's receiver: its start (and the shutdown
                // on its failure) is WPF's, which Mono lacks.
                var viewModel = (AppViewModel)FormatterServices.GetUninitializedObject(typeof(AppViewModel));
                typeof(AppViewModel).GetProperty("Model").SetValue(viewModel, new AppModel());
                viewModel.Model.AllHelp = HelpPage.LoadFromXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", "Pages.xml"));

                // No help in en-GB: the culture of its language is taken, then the first issue and its first page.
                Assert.True(viewModel.TrySetCurrentPageByParamString("/en-GB/"));
                var page = viewModel.Model.CurrentPage;
                Assert.Equal(new[] { "en-US", "Main", "Start", "index.html" }, new[] { page.Culture, page.Issue, page.Name, page.File });
                Assert.Equal("en-US", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Same(page, Assert.Single(Assert.Single(viewModel.Model.CurrentHelp.Children).Children));

                // A page the help lacks keeps the page shown; the window is brought up all the same.
                var shown = 0;
                viewModel.ShowWindowOnCurrentPageEvent += (sender, e) => shown++;
                viewModel.PrepareReceivedParam("//en-US/Main/Settings/");
                Assert.Equal(1, shown);
                Assert.Same(page, viewModel.Model.CurrentPage);
                // Once a named page is shown, parameters without a name change nothing.
                Assert.False(viewModel.TrySetCurrentPageByParamString("/en-US/Main/"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
