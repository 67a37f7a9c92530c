// Stand-in for the network and system health-check libraries (not served here): TCP connect, ICMP ping and process checks.
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using HealthChecks.Network;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace HealthChecks.Network
{
    public class TcpHealthCheckOptions
    {
        internal List<(string Host, int Port)> Hosts { get; } = new();

        public TcpHealthCheckOptions AddHost(string host, int port)
        {
            Hosts.Add((host, port));
            return this;
        }
    }

    public class PingHealthCheckOptions
    {
        internal List<(string Host, int Timeout)> Hosts { get; } = new();

        /// <param name="timeout">Milliseconds to wait for the echo reply.</param>
        public PingHealthCheckOptions AddHost(string host, int timeout)
        {
            Hosts.Add((host, timeout));
            return this;
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class NetworkAndSystemHealthCheckBuilderExtensions
    {
        /// <summary>Healthy when a TCP connection opens to every host.</summary>
        public static IHealthChecksBuilder AddTcpHealthCheck(this IHealthChecksBuilder builder, Action<TcpHealthCheckOptions> setup,
            string name = default, HealthStatus? failureStatus = default, IEnumerable<string> tags = default, TimeSpan? timeout = default)
        {
            var options = new TcpHealthCheckOptions();
            setup?.Invoke(options);
            return builder.Add(new HealthCheckRegistration(name ?? "tcp", _ => new ProbeHealthCheck(async ct =>
            {
                foreach (var (host, port) in options.Hosts)
                {
                    using var client = new TcpClient();
                    await client.ConnectAsync(host, port, ct);
                }
                return null;
            }), failureStatus, tags, timeout));
        }

        /// <summary>Healthy when every host answers an ICMP echo within its timeout.</summary>
        public static IHealthChecksBuilder AddPingHealthCheck(this IHealthChecksBuilder builder, Action<PingHealthCheckOptions> setup,
            string name = default, HealthStatus? failureStatus = default, IEnumerable<string> tags = default, TimeSpan? timeout = default)
        {
            var options = new PingHealthCheckOptions();
            setup?.Invoke(options);
            return builder.Add(new HealthCheckRegistration(name ?? "ping", _ => new ProbeHealthCheck(async ct =>
            {
                foreach (var (host, hostTimeout) in options.Hosts)
                {
                    using var ping = new Ping();
                    var reply = await ping.SendPingAsync(host, TimeSpan.FromMilliseconds(hostTimeout), cancellationToken: ct);
                    if (reply.Status != IPStatus.Success)
                    {
                        return $"Ping to {host} failed: {reply.Status}";
                    }
                }
                return null;
            }), failureStatus, tags, timeout));
        }

        /// <summary>Healthy when the predicate holds for the running processes named <paramref name="processName" />.</summary>
        public static IHealthChecksBuilder AddProcessHealthCheck(this IHealthChecksBuilder builder, string processName, Func<Process[], bool> predicate,
            string name = default, HealthStatus? failureStatus = default, IEnumerable<string> tags = default, TimeSpan? timeout = default)
        {
            return builder.Add(new HealthCheckRegistration(name ?? "process", _ => new ProbeHealthCheck(_ =>
                Task.FromResult(predicate(Process.GetProcessesByName(processName)) ? null : $"Process {processName} check failed")),
                failureStatus, tags, timeout));
        }

        /// <summary>Runs a probe that returns null when healthy, or why not.</summary>
        private class ProbeHealthCheck : IHealthCheck
        {
            private readonly Func<CancellationToken, Task<string>> _probe;

            public ProbeHealthCheck(Func<CancellationToken, Task<string>> probe) => _probe = probe;

            public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
            {
                try
                {
                    var failure = await _probe(cancellationToken);
                    return failure == null ? HealthCheckResult.Healthy() : new HealthCheckResult(context.Registration.FailureStatus, failure);
                }
                catch (Exception ex)
                {
                    return new HealthCheckResult(context.Registration.FailureStatus, ex.Message, ex);
                }
            }
        }
    }
}
