using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using Amazon.S3;
using FTPRushCore.Models;

namespace FTPRush.Tests
{
    /// <summary>
    /// S3 stand-in (npm s3rver) on a free loopback port with a temp data folder, holding the
    /// bucket Bucket; the process's AWS_ENDPOINT_URL_S3 points the SDK at it while it runs.
    /// </summary>
    public sealed class S3Server : ServerProcess
    {
        public const string AccessKey = "S3RVER";
        public const string SecretKey = "S3RVER";
        public const string Bucket = "rush-bucket";
        private const string EndpointVariable = "AWS_ENDPOINT_URL_S3";

        private readonly string _oldEndpoint = Environment.GetEnvironmentVariable(EndpointVariable);
        private readonly S3rverPipeline _pipeline = new S3rverPipeline();

        public S3Server()
        {
            var start = new ProcessStartInfo("s3rver", $"-d \"{Folder}\" -a 127.0.0.1 -p 0 -s")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Its continuation tokens (lists cut short) use DES, which Node keeps in the legacy provider.
            start.EnvironmentVariables["NODE_OPTIONS"] = "--openssl-legacy-provider";
            Process = Process.Start(start);
            Process.ErrorDataReceived += (s, e) => { };
            Process.BeginErrorReadLine();
            // It prints an empty line first.
            string line;
            do
            {
                line = Process.StandardOutput.ReadLine();
            } while (line == string.Empty);
            if (line == null || !line.StartsWith("S3rver listening on "))
            {
                Dispose();
                throw new InvalidOperationException("s3rver did not start (npm install -g s3rver@3.7.1)");
            }
            var endpoint = "http://" + line.Substring(20);
            Environment.SetEnvironmentVariable(EndpointVariable, endpoint);
            RuntimePipelineCustomizerRegistry.Instance.Register(_pipeline);
            using (var client = new AmazonS3Client(AccessKey, SecretKey, new AmazonS3Config { ServiceURL = endpoint, ForcePathStyle = true }))
            {
                client.PutBucketAsync(Bucket).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Signs with version 2, the only signatures s3rver checks; its bucket-level requests
        /// fail that check, so only a test of the log-in (the bucket list) turns it on.
        /// </summary>
        public bool SignatureVersion2
        {
            get { return _pipeline.Version2; }
            set { _pipeline.Version2 = value; }
        }

        public Server ToServer(string secretKey = SecretKey)
        {
            return new Server { Protocol = ServerProtocol.AmazonS3, Username = AccessKey, Password = secretKey };
        }

        public override void Dispose()
        {
            RuntimePipelineCustomizerRegistry.Instance.Deregister(_pipeline.UniqueName);
            Environment.SetEnvironmentVariable(EndpointVariable, _oldEndpoint);
            base.Dispose();
        }

        /// <summary>
        /// Every SDK client of the test process signs with SignatureVersion2's choice while the
        /// server runs.
        /// </summary>
        private class S3rverPipeline : IRuntimePipelineCustomizer
        {
            public bool Version2 { get; set; }

            public string UniqueName => "s3rver";

            public void Customize(Type serviceClientType, RuntimePipeline pipeline)
            {
                pipeline.AddHandler(new Handler(this));
            }
        }

        private class Handler : PipelineHandler
        {
            private readonly S3rverPipeline _owner;

            public Handler(S3rverPipeline owner)
            {
                _owner = owner;
            }

            public override Task<T> InvokeAsync<T>(IExecutionContext executionContext)
            {
                ((ClientConfig)executionContext.RequestContext.ClientConfig).SignatureVersion = _owner.Version2 ? "2" : "4";
                return base.InvokeAsync<T>(executionContext);
            }
        }
    }
}
