/*
 * Scripts input into the vor scene and checks that each trigger steps the gaze-space label from
 * historic to predicted to frames-ago and back, with the canvas hidden in the predicted step and
 * shown again after it.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class VorTests : EngineTest
{
    [Fact]
    public void TriggerCyclesGazeSpacesAndTogglesCanvasWhileMarkerFollowsGaze()
    {
        Scenes.Build("vor", new string[0]);
        Run("gaze 0.1 0 1", "frames 30");
        var text = Find("Gaze Space").GetComponent<TMP_Text>();
        var canvas = Find("Canvas").GetComponent<Canvas>();
        var pendulum = Find("Pendulum").transform;
        Assert.Contains("historic", text.text);
        // Marker x is three times gaze x: 0.1 gives 0.3, later -0.2 gives -0.6.
        Assert.Equal(0.3f, Find("Gaze Marker").transform.position.x, 3);
        // Kept to show the pendulum has moved by the next check.
        var x = pendulum.position.x;

        Run("trigger", "frames 2");
        Assert.Contains("predicted", text.text);
        Assert.False(canvas.enabled);
        Assert.NotEqual(x, pendulum.position.x);

        Run("trigger", "frames 2", "gaze -0.2 0 1", "frames 1");
        Assert.Contains("X frames ago", text.text);
        Assert.True(canvas.enabled);
        Assert.Equal(-0.6f, Find("Gaze Marker").transform.position.x, 3);

        Run("trigger", "frames 2");
        Assert.Contains("historic", text.text);
    }
}
