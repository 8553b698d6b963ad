/*
 * Runs GenerateMDILTask against the MDILXAPCompile stub, which the tests expect to find in the
 * test run's own folder. That stub copies each .dll of the input folder to an .mdil file in the
 * output folder, and the tests check that the task reports the compiler's exit code. A further
 * test checks that the helper reading the compiler's result XML returns only the NullAssembly
 * sources.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.CommonProject.SmartDevice.GenerateMDIL;
using Xunit;

namespace WPToolXap.Tests
{
    public class GenerateMDILTaskTests : TestFolder
    {
        private static readonly string CompilerFolder = AppDomain.CurrentDomain.BaseDirectory;

        private GenerateMDILTask Task(string input, string compilerFolder)
        {
            GenerateMDILTask task = new GenerateMDILTask();
            // The arguments are the input folder, an output folder "mdil" under the test folder,
            // null, and the folder expected to hold the compiler.
            task.Initialize(input, Path.Combine(this.Folder, "mdil"), null, compilerFolder);
            return task;
        }

        [Fact]
        public void ExecuteRunsTheCompilerOnAFolder()
        {
            string input = Directory.CreateDirectory(Path.Combine(this.Folder, "msil")).FullName;
            File.WriteAllText(Path.Combine(input, "App.dll"), "assembly");

            GenerateMDILTask task = this.Task(input, CompilerFolder);

            Assert.True(task.Execute());
            Assert.Equal(0, task.ErrorCode);
            // The stub compiler copies bytes rather than compiling, so App.mdil holds the same
            // text as App.dll.
            Assert.Equal("assembly", File.ReadAllText(Path.Combine(this.Folder, "mdil", "App.mdil")));
        }

        [Fact]
        public void ExecuteFailsWithTheCompilersCode()
        {
            GenerateMDILTask missingInput = this.Task(Path.Combine(this.Folder, "missing"), CompilerFolder);
            GenerateMDILTask missingCompiler = this.Task(this.Folder, this.Folder);

            Assert.False(missingInput.Execute());
            // An input folder that does not exist makes the stub exit with 1, and the task passes
            // that code on.
            Assert.Equal(1, missingInput.ErrorCode);
            Assert.False(missingCompiler.Execute());
            // The test folder holds no compiler, and the task then reports 9999.
            Assert.Equal(9999, missingCompiler.ErrorCode);
        }

        [Fact]
        public void ListOfMDILFileGeneratedReadsTheResultFile()
        {
            string result = this.TextFile("MDILXapCompileOutput.xml",
                "<CompileAssemblies><NullAssembly source=\"A.dll\" /><Assembly source=\"B.dll\" /><NullAssembly source=\"C.dll\" /></CompileAssemblies>");

            // Only NullAssembly elements are listed, in document order, so the Assembly element
            // for B.dll is left out.
            Assert.Equal(new[] { "A.dll", "C.dll" }, GenerateMDILTask.ListOfMDILFileGenerated(result));
        }
    }
}
