#!/usr/bin/env bash
# Starts the site replacement on 127.0.0.1, then the console phone with EVRODEX_SITE pointing at it;
# stops the site when the phone quits. PORT chooses the site's port (5080 when unset).
set -e
cd "$(dirname "$0")"
port=${PORT:-5080}
dotnet build stubs/CongregationSite -nologo -v q > /dev/null
dotnet build stubs/ConsolePhone -nologo -v q > /dev/null
dotnet stubs/CongregationSite/bin/Debug/net10.0/CongregationSite.dll "$port" &
site=$!
trap 'kill $site' EXIT
until (echo > /dev/tcp/127.0.0.1/"$port") 2> /dev/null; do sleep 0.2; done
EVRODEX_SITE=http://127.0.0.1:$port dotnet stubs/ConsolePhone/bin/Debug/net10.0/ConsolePhone.dll
