using System.IO;
using EA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class AddinTests
    {
        [Fact]
        public void DecisionGetsItsTemplateAsNotes()
        {
            Repository repository = Model.New(out Package concept);
            Element decision = Model.AddElement(concept, "Use XMI", "Decision");
            ACES_Description_Templates.Main addin = new ACES_Description_Templates.Main();
            addin.EA_Connect(repository);

            Assert.True(addin.EA_OnPostNewElement(repository, Model.NewElementEvent(decision)));

            Assert.Equal(Model.ReadBesideDll(typeof(ACES_Description_Templates.Main), "Templates/Decision.tplt"), repository.GetElementByID(decision.ElementID).Notes);
        }
    }
}
