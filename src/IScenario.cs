/*
 * Scenario contract: a cancellable asynchronous run given a recorder, plus simulated input.
 */
using System.Threading;
using System.Threading.Tasks;
using Tobii.Ocumen.Recording;

public interface IScenario
{
    Task Run(CancellationToken cancellationToken, RecordingManager recorder);
    void SimulateInput();
}
