# Starts and stops on 127.0.0.1 the outside servers the services talk to: azurite's queue service (the auto-match
# queue, port 10001, as UseDevelopmentStorage=true expects) and moto_server (the auto-category SQS queue, port 5005).
# start_servers also creates the queues the settings name.
# Sourced from the repository root by run-tests.sh and start-host.sh: start_servers, then stop_servers on exit.
# azurite is installed with npm into .tools/ (git-ignored) the first time.

SERVERS_DIR=.tools
SERVER_PIDS=()

wait_for_port()
{
    local port=$1 pid=$2 tries=0
    until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do
        if ! kill -0 "$pid" 2>/dev/null || [ $((tries += 1)) -gt 300 ]; then
            echo "server on port $port did not start; see $SERVERS_DIR/*.log" >&2
            return 1
        fi
        sleep 0.2
    done
}

start_servers()
{
    mkdir -p "$SERVERS_DIR"
    if [ ! -x "$SERVERS_DIR/node_modules/.bin/azurite-queue" ]; then
        npm install --prefix "$SERVERS_DIR" --no-save --no-audit --no-fund azurite@3.35.0 >"$SERVERS_DIR/npm.log" 2>&1 \
            || { cat "$SERVERS_DIR/npm.log" >&2; return 1; }
    fi

    "$SERVERS_DIR/node_modules/.bin/azurite-queue" --skipApiVersionCheck --inMemoryPersistence --disableTelemetry \
        --queueHost 127.0.0.1 --queuePort 10001 >"$SERVERS_DIR/azurite.log" 2>&1 &
    SERVER_PIDS+=($!)
    wait_for_port 10001 $!

    moto_server -H 127.0.0.1 -p 5005 >"$SERVERS_DIR/moto.log" 2>&1 &
    SERVER_PIDS+=($!)
    wait_for_port 5005 $!

    python3 - examples/BankFeedsHost/settings.json <<'PY'
import base64, datetime, hashlib, hmac, json, sys, urllib.request, boto3
settings = json.load(open(sys.argv[1]))
sqs = settings["BankFeedsAutoCategorySqsSettings"]
boto3.client("sqs", endpoint_url=sqs["ServiceUrl"], region_name=sqs["Region"], aws_access_key_id=sqs["AccessKey"],
             aws_secret_access_key=sqs["SecretKey"]).create_queue(QueueName=sqs["QueueUrl"].rsplit("/", 1)[1])
# The auto-match queue, created with azurite's well-known development account and key (Shared Key signature).
account, queue = "devstoreaccount1", settings["BankFeedsAutoMatchQueueName"]
key = base64.b64decode("Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==")
headers = {"x-ms-date": datetime.datetime.now(datetime.timezone.utc).strftime("%a, %d %b %Y %H:%M:%S GMT"), "x-ms-version": "2018-03-28"}
signed = "PUT\n" + "\n" * 11 + "".join(k + ":" + v + "\n" for k, v in sorted(headers.items())) + "/%s/%s/%s" % (account, account, queue)
headers["Authorization"] = "SharedKey %s:%s" % (account, base64.b64encode(hmac.new(key, signed.encode(), hashlib.sha256).digest()).decode())
urllib.request.urlopen(urllib.request.Request("http://127.0.0.1:10001/%s/%s" % (account, queue), method="PUT", headers=headers))
PY
}

stop_servers()
{
    local pid
    for pid in "${SERVER_PIDS[@]}"; do
        kill "$pid" 2>/dev/null && wait "$pid" 2>/dev/null || true
    done
    SERVER_PIDS=()
}
