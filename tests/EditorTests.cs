using System.Linq;
using RTEditor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EditorTests
    {
        /// <summary>The Loader's menu, then the level editor.</summary>
        static TestHost Editor()
        {
            TestHost host = new TestHost();
            host.Run("wait 1", "click MenuManager.GoLevelEditor", "wait 0.5");
            return host;
        }

        [Fact]
        public void OpeningTheEditorFromTheMenuStartsANewMapWithTheGround()
        {
            using (TestHost host = Editor())
            {
                EditableObject ground = Assert.Single(EditableObject.editableObjects);
                Assert.Equal(23, ground.uniqueID);
                Assert.Equal(new Vector3(0f, 5f, 0f), ground.transform.position);
                Assert.Equal(6, ObjPaletteButton.objPaletteButtons.Count);
                Assert.DoesNotContain("Exception", host.Output);
            }
        }
    }
}
