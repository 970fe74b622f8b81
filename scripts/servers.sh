# Starts and stops on 127.0.0.1 the outside servers the services talk to: azurite's queue service (the auto-match
# queue, port 10001, as UseDevelopmentStorage=true expects) and moto_server (the auto-category SQS queue, port 5005).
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
import json, sys, boto3
sqs = json.load(open(sys.argv[1]))["BankFeedsAutoCategorySqsSettings"]
boto3.client("sqs", endpoint_url=sqs["ServiceUrl"], region_name=sqs["Region"], aws_access_key_id=sqs["AccessKey"],
             aws_secret_access_key=sqs["SecretKey"]).create_queue(QueueName=sqs["QueueUrl"].rsplit("/", 1)[1])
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
